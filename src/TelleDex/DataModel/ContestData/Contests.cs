/*
 * Keeps the client's list of contests, matched by ScheduledContestID, and merges server contest
 * data into it: AddOrUpdateContest either builds a new Contest or updates the existing one in
 * place. Lookups, filtered listings and id lists all read from the same list, and transaction
 * histories are routed to the matching contest.
 */
using TelleDex.ApiModels;
using TelleDex.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelleDex.DataModel.ContestData
{
    public class Contests : IEnumerable, IContests
    {
        /// <summary>
        /// Holds at most one entry per contest id, since entries are added only through
        /// AddOrUpdateContest, which first looks for an existing one.
        /// </summary>
        private List<IContestInternal> _contests;        

        public Contests()
        {
            _contests = new List<IContestInternal>();
        }

        public int Count { get { return _contests.Count; } }

        public bool ContainsContest(int id)
        {
            bool result = false;
            if (_contests.Exists(x => x.ContestId == id))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// New contests already InProgress are flagged for a full refresh, since no
        /// NotStarted-to-InProgress transition will be seen for them; existing ones are updated and
        /// flag themselves on a state transition. The returned object is the one stored in the
        /// list.
        /// </summary>
        public IContestInternal AddOrUpdateContest(MyContestInfo contest)
        {
            IContestInternal replacethis = _contests.Find(x => x.ContestId == contest.ScheduledContestID);
            if (replacethis == null)
            {
                replacethis = new Contest(contest);
                if (replacethis.State == ContestState.InProgress)
                {
                    replacethis.needFullContestRefresh = true;
                }

                _contests.Add(replacethis);
            }
            else
            {                             
                replacethis.Update(contest);
            }

            return replacethis;
        }

        /// <summary>
        /// Returns null when no contest has the id.
        /// </summary>
        public IContest GetContestById(int id)
        {
            IContest found = _contests.Find(x => x.ContestId == id);
            return found;
        }

        public IContest GetContestByName(string name)
        {
            throw new NotImplementedException();
        }

        public TelleDex.DataModel.PlayerData.IPlayers GetContestPlayers()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A contest is kept only if its State equals contestState exactly; DraftPortfolioType.All
        /// and a ContestTypeId of 0 act as wildcards. Example: InProgress, All and 0 return every
        /// in-progress contest.
        /// </summary>
        public List<IContest> GetContests(ContestState contestState, DraftPortfolioType contestPortfolioType,
            ContestUserType userType, int ContestTypeId, int localUserId)
        {
            List<IContest> primaryResult = new List<IContest>();

            foreach (IContest contest in _contests)
            {
                if (contest.State == contestState)
                {
                    if (contestPortfolioType == DraftPortfolioType.All || contest.ContestPortfolioType == contestPortfolioType)
                    {
                        if (ContestTypeId == 0 || contest.ContestTypeID == ContestTypeId)
                        {
                            primaryResult.Add(contest);
                        }                        
                    }
                }
            }

            if (userType == ContestUserType.All)
            {
                return primaryResult;
            }

            List<IContest> myContestsResult = new List<IContest>();
            foreach (IContest contest in primaryResult)
            {
                myContestsResult.Add(contest);                
            }
            return myContestsResult;
        }


        /// <summary>
        /// Returns the internal list itself, not a copy, so changes made by the caller change this
        /// collection.
        /// </summary>
        public List<IContestInternal> GetAllContests()
        {
            return _contests;
        }

        /// <summary>
        /// Returns the id of every contest held, which ContestsDataManager uses when pruning stored
        /// contest invites.
        /// </summary>
        public List<int> GetMyContestIds()
        {
            List<int> rez = new List<int>();
            foreach (IContestInternal contest in _contests)
            {
                rez.Add(contest.ContestId);
            }
            return rez;
        }

        /// <summary>
        /// The contest must already be held: for an unknown id GetContestById gives null and the
        /// call throws NullReferenceException.
        /// </summary>
        public void UpdateUserTransactionHistory(int contestId, List<ContestTransactionBase> serverTransactions)
        {
            IContestInternal contest = (IContestInternal)GetContestById(contestId);
            contest.UpdateUserTransactionHistory(serverTransactions);
        }



        public void ExecuteIntervalAction()
        {
            // do nothing
        }
        /// <summary>
        /// Yields contests in list order; changing the list during enumeration makes the List
        /// enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (IContestInternal contest in _contests)
            {
                yield return contest;
            }
        }
    }
}
