/*
 * Contract for the contest collection. It supports lookups by id, by name and by state, type and
 * user filters, and it adds or updates a contest from MyContestInfo and returns the internal
 * contest. It also runs interval and transaction-history updates keyed by contest id. Because it
 * uses non-generic IEnumerable, enumeration yields items typed as object.
 */
using System.Collections;
using System.Collections.Generic;
using TelleDex.ApiModels;
using TelleDex.Common;

namespace TelleDex.DataModel.ContestData
{
	// Public interface for contests collection. Implementation class is internal.
	public interface IContests : IEnumerable
	{
		int Count
		{ get; }

		// Contest retrieval functions.
        bool ContainsContest(int id);
		IContestInternal AddOrUpdateContest(MyContestInfo contest);
        List<IContest> GetContests(ContestState contestState, DraftPortfolioType contestPortfolioType, ContestUserType userType, int ContestTypeId, int localUserId);
		List<IContestInternal> GetAllContests();
		List<int> GetMyContestIds();
        IContest GetContestById(int id);
        IContest GetContestByName(string name);

		void ExecuteIntervalAction();
		void UpdateUserTransactionHistory(int contestId, List<ContestTransactionBase> serverTransactions);
	}
}
