namespace TelleDex.DataModel.TransactionClasses
{
	/// <summary>
	/// Transaction kinds as UserContestant books them.
	/// </summary>
	public enum TransactionTypes
	{
		Buy = 1,
		Sell = 2,
		SellShort = 3
	}
}
