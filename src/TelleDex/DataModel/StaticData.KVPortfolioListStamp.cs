using System;

namespace TelleDex.DataModel
{
	public partial class StaticData
	{
		/// <summary>
		/// Returns a date representing Sept 1, 2015.
		/// </summary>
		/// <returns>The KV portfolio list stamp.</returns>
		public static DateTime DefaultKVPortfolioListStamp()
		{
			// DateTimeKind is Unspecified, so no time zone is attached; time is midnight.
			return new DateTime(2015, 9, 1);
		}
		
	}
}
