/*
 * Contracts for a contest, its internal update side and the data manager that owns the contest
 * collection, plus contest enums. IContest exposes contest settings, timing strings and the user's
 * entry results. IContestInternal adds calls that take MyContestInfo, transactions and lists of
 * ContestTransactionBase to refresh it. IContestDataManager extends IDataManager with the contest
 * collection, contest types and a join-request builder.
 */
using System;
using System.Collections.Generic;
using TelleDex.ApiModels;
using TelleDex.Common;
using TelleDex.DataModel.TransactionClasses;

namespace TelleDex.DataModel.ContestData
{
    public delegate void ContestTimeRemainingDelegate(string timeRemaining);

    // Public interface for contest. Implementation class is internal.
    public interface IContest
    {
        int ContestId { get; }
        string Name { get; }
        int ContestTypeID { get; }
        string Description { get; }
        /// <summary>
        /// Both times are nullable, so a contest may have no start or no end time.
        /// </summary>
        DateTime? StartTime { get; }
        DateTime? EndTime { get; }
        ContestState State { get; }
        DateTime TimeLastUpdated { get; set; }
        UserContestant UserContestantInfo { get; }
        DraftPortfolioType ContestPortfolioType { get; }
        ContestUserType CurrentContestUserType { get; }
        decimal StartingCash { get; }
        decimal TopPrize { get; }
        decimal EntryFee { get; }
        int MinPlayersPerTeam { get; }
        int NumberTeams { get; }
        int MaxNumberEntries { get; }
        int PlayersPerTeam { get; }
        long? ChatID { get; set; }
        int EntryCount { get; }

        // Methods.
        decimal CalculateTeamPnL(int teamId, List<OpponentContestant> contestants);
        string GetTimeTillStart();
        string GetTimeTillEnd();
        string GetLocalStartTime();
        string GetLocalEndTime();
        string GetContestDuration();

        int ContestantID { get; set; }
        decimal MyLastTopPNL { get; }
        int MyLastTopRank { get; }
        decimal MyTotalWinnings { get; }
        int MyTotalEntries { get; }
        decimal MyTotalPotentialWinnings { get; }
        bool NeedRefresh { get; set; }
    }

    public interface IContestInternal : IContest
    {
        bool Update(MyContestInfo latestContest);
        void ExecuteTransaction(ITransaction transaction);
        void UpdateUserTransactionHistory(List<ContestTransactionBase> serverTransactions);
        bool needFullContestRefresh { get; set; }
        bool ContestFinishedNotified { get; set; }
    }

    public interface IContestDataManager : IDataManager
    {
        IContests Contests { get; }
        List<ContestTypeBase> ContestTypes { get; }
        void GenerateJoinContestRequest(int contestId, int portfolioId, int entryCount, bool updatePortfolioBook, int inTeamId, FullPortfolio portfolio);
    }

    /// <summary>
    /// Numbering starts at 1, so default(ContestState) is 0 and names no state.
    /// </summary>
    public enum ContestState
    {
        NotStarted = 1,
        InProgress = 2,
        Complete = 3,
        Canceled = 4
    }

    /// <summary>
    /// All is 0, so an unset value of this type means All.
    /// </summary>
    public enum ContestUserType
    {
        All,
        Mine
    }

    public enum ContestsSortBy
    {
        None,
        StartDate,
        Alphabetical
    }

    /// <summary>
    /// Unlike DataSortDirection in Common, this enum gives 0 to None, so Ascending is 1 here but 0
    /// there. A numeric cast between the two shifts the direction.
    /// </summary>
    public enum SortDirection
    {
        None,
        Ascending,
        Descending
    }
}
