/*
 * Times travel as strings holding a DateTime's ToBinary value written in decimal. These helpers
 * build such strings, shift them, measure the time left or the fraction of time elapsed, and
 * format decimals for display. Every method is static. The scratch fields are shared by all calls
 * to getTimedCompletionPercent.
 */
using System;
using System.Globalization;

public class EquationHelper
{
	/// <summary>
	/// Scratch values for getTimedCompletionPercent; each call overwrites them.
	/// </summary>
	private static DateTime getTimedCompletion_startTimeDate;
	private static DateTime getTimedCompletion_endTimeDate;
	private static DateTime getTimedCompletion_currTimeDate;
	private static TimeSpan getTimedCompletion_startEndDifference;
	private static TimeSpan getTimedCompletion_timeElapsed;
	private static int getTimedCompletion_totalSeconds;
	private static int getTimedCompletion_elapsedSeconds;

	public static string getCurrentDateTimeString()
	{
		// ToBinary keeps the DateTimeKind in the number, so convertStringToDateTime can read this
		// string back.
		return DateTime.Now.ToBinary().ToString();
	}

	public static string getFutureTimeString(string startTime, int minutes, int hours)
	{
		DateTime time = convertStringToDateTime(startTime);
		time = time.AddMinutes(minutes);
		time = time.AddHours(hours);
		return time.ToBinary().ToString();
	}

	public static string getPastTimeString(string startTime, int minutes, int hours)
	{
		DateTime time = convertStringToDateTime(startTime);
		// Both amounts are negated, so 30 minutes and 2 hours moves the time 2 h 30 min earlier.
		time = time.AddMinutes(-minutes);
		time = time.AddHours(-hours);
		return time.ToBinary().ToString();
	}

	public static string getTimeUntilTime(string endTime)
	{
		DateTime end = convertStringToDateTime(endTime);
		DateTime now = DateTime.Now;
		TimeSpan remaining = end.Subtract(now);
		// Whole hours, days included, and zero-padded minutes: 1 day 2 h 5 min gives "26:05".
		return (int)remaining.TotalHours + ":" + remaining.Minutes.ToString("00");
	}

	/// <summary>
	/// The current time comes from DateTime.Now, not from currentTime. Start 10:00, end 12:00 and
	/// now 11:00 gives 3600 / 7200 = 0.5. The result is not clamped: it is negative before the
	/// start and above 1 after the end. Equal start and end divide by zero in float, which gives
	/// infinity or NaN rather than an exception.
	/// </summary>
	public static float getTimedCompletionPercent(string startTime, string currentTime, string completionTime)
	{
		getTimedCompletion_startTimeDate = convertStringToDateTime(startTime);
		getTimedCompletion_endTimeDate = convertStringToDateTime(completionTime);
		getTimedCompletion_currTimeDate = DateTime.Now;
		getTimedCompletion_startEndDifference = getTimedCompletion_endTimeDate.Subtract(getTimedCompletion_startTimeDate);
		getTimedCompletion_timeElapsed = getTimedCompletion_currTimeDate.Subtract(getTimedCompletion_startTimeDate);
		getTimedCompletion_totalSeconds = Convert.ToInt32(getTimedCompletion_startEndDifference.TotalSeconds);
		getTimedCompletion_elapsedSeconds = Convert.ToInt32(getTimedCompletion_timeElapsed.TotalSeconds);
		return (float)getTimedCompletion_elapsedSeconds / (float)getTimedCompletion_totalSeconds;
	}

	/// <summary>
	/// Convert.ToInt64 throws a FormatException on non-numeric text and returns 0 for null, which
	/// reads back as DateTime.MinValue.
	/// </summary>
	private static DateTime convertStringToDateTime(string inStr)
	{
		return DateTime.FromBinary(Convert.ToInt64(inStr));
	}

	public static string convertDateTimeToString(DateTime inTime)
	{
		return inTime.ToBinary().ToString();
	}

	public static string formatCashValue(decimal inCash)
	{
		// A new CultureInfo makes the format writable, so the current culture itself is not
		// changed. Pattern 1 puts the minus before the symbol, as in -$5.00 for en-US.
		NumberFormatInfo format = new CultureInfo(CultureInfo.CurrentCulture.ToString()).NumberFormat;
		format.CurrencyNegativePattern = 1;
		return string.Format(format, "{0:c}", inCash);
	}

	public static string formatNumberValue(decimal inValue)
	{
		NumberFormatInfo format = new CultureInfo(CultureInfo.CurrentCulture.ToString()).NumberFormat;
		format.CurrencyNegativePattern = 1;
		// Zero gives "0", and the format object built above is not used.
		return inValue.ToString("###,###,###,##0");
	}
}
