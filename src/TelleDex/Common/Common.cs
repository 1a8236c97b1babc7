/*
 * Shared enums for server operation names, error states, sort direction, asset and sector classes,
 * data manager keys, draft portfolio sides and holding positions. Other layers pass these values
 * when they request operations and look up data managers.
 */
namespace TelleDex.Common
{
	/// <summary>
	/// Members take implicit values from 0 in declaration order, for example GetPlayers is 6 and
	/// BankingSummary is 40, so inserting a member renumbers every later one.
	/// </summary>
	public enum OperationName
	{
		// User mgmt operations.
		RegisterUser,
		Login,
		GetUser,
		UpdateUser,
		Logout,
		ForgotPassword,

		// Contest mgmt operations.
		GetPlayers,
		srv_GetPortfolioTypes,
		GetDraftPortfolios,
		GetDraftPortfolioHeaders,
		GetDraftPortfolio,
		CreateDraftPortfolio,
		SaveDraftPortfolio,
		DeleteDraftPortfolio,
		srv_GetContestTypes,
		GetContestList,
		GetMyContests,
		JoinContest,
		ExecuteTransaction,
		srv_GetPlayersInContest,
		srv_GetUserContestTransactions,
		GetContestPortfolio,
		UpdateContestPortfolio,
		GetSelectedInstruments,
		GetInstruments,
		GetKVPortfolios,
		GetMarketData,

		// Chat operations.
		GetFriendList,
		AddFriend,
		RemoveFriend,
		GetChatTypes,
		CreateGroupChatSession,
		GetFriendChatSessions,
		SendChatMessage,
		SendDirectChatMessage,
		GetLatestMessagesAndEvents,
		srv_GetUserChatSessions,
        
        // Banking operations.
        DepositCC,
        DepositInApp,
        WithdrawPP,
        BankingSummary
	};

	// Error status enum object.
    public enum ErrorStatusName
	{
	    None,
		ServerOffline
	}

    public enum DataSortDirection
    {
        Ascending,
        Descending
    }

    /// <summary>
    /// None comes last with the value 4, so default(AssetClass) is Equity, not None.
    /// </summary>
    public enum AssetClass
    {
        Equity,
        Currency,
        ETF,
        Commodity,
        None
    }

    public enum SectorClass
    {
        None
    }

    public enum DataManagerName
    {
        Contest,
        Player,
        Portfolio,
        User,
        Instrument,
        Chat,
        Banking
    }

    /// <summary>
    /// Numbering starts at 1, and All (3) equals Long | Short even though the enum is not marked
    /// [Flags]. The default value 0 matches no member.
    /// </summary>
    public enum DraftPortfolioType
    {
        Long = 1,
        Short = 2,
        All = 3
    }

    public enum HoldingPositionType
    {
        Long,
        Short
    }
}
