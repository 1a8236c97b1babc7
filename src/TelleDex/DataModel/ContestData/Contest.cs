/*
 * Client-side model of one scheduled contest: it copies server contest data into itself, keeps the
 * contest's state and portfolio type as enums, and owns the local user's UserContestant with its
 * cash, holdings and transactions. Update is called when fresh server data arrives and reports the
 * state changes that need the contest's details reloaded, through both its return value and
 * needFullContestRefresh. Transactions reach the UserContestant one at a time through
 * ExecuteTransaction or as a full server history through UpdateUserTransactionHistory. The time
 * helpers shift the server StartTime and EndTime by DataRepositoryManager.instance.ServerClockSync
 * before comparing them with the local clock or formatting them.
 */
using TelleDex.ApiModels;
using TelleDex.Common;
using TelleDex.DataModel.InstrumentData;
using TelleDex.DataModel.TransactionClasses;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelleDex.DataModel.ContestData
{
    public class Contest : MyContestInfo, IContest, IContestInternal
    {
        /// <summary>
        /// Created in init, which only the constructors call, so Update keeps the same instance and
        /// the transactions it holds.
        /// </summary>
        private UserContestant _userContestant;
        /// <summary>
        /// Enum copy of ContestStateID; Update compares it with the incoming state before
        /// overwriting it.
        /// </summary>
        private ContestState _contestState;
          private DraftPortfolioType _contestPortfolioType;
        
        public bool ContestFinishedNotified {
            get;
            set;
        }

        /// <summary>
        /// Both constructors copy the server fields first because init reads ContestStateID,
        /// PortfolioTypeID and StartingCash from them.
        /// </summary>
        public Contest(ScheduledContestBase data)
        {
            Helpers.CopySourceProperties(data, this);
            init();
        }

        public Contest(MyContestInfo data)
        {
            Helpers.CopySourceProperties(data, this);
            init();
        }        

        private IInstruments _instruments
        {
            get { return GameDataSource._instruments; }
        }

        /// <summary>
        /// Converts the raw ids to enums and creates the user's contestant record; a number with no
        /// named enum value is kept as is by the cast.
        /// </summary>
        protected void init()
        {
            _contestState = (ContestState)ContestStateID;
            _contestPortfolioType = (DraftPortfolioType)PortfolioTypeID;


            // A missing or non-positive starting cash defaults to 1,000,000, so the contestant's
            // cash and PnL always have a positive base.
            if (StartingCash <= 0)
            {
                StartingCash = 1000000;
            }

            _userContestant = new UserContestant(ContestId, DataRepositoryManager.instance.UserId, StartingCash);
        }


        /// <summary>
        /// Returns true only for the transitions NotStarted to InProgress and InProgress to
        /// Complete; for example an InProgress contest arriving as Complete returns true, while a
        /// repeated Complete returns false.
        /// </summary>
        public bool Update(MyContestInfo data)
        {
            bool somethingChangedToReloadDetails = false;
            if (_contestState == ContestState.NotStarted && data.ContestStateID == (int)ContestState.InProgress){
                somethingChangedToReloadDetails = true;
            }else if (_contestState == ContestState.InProgress  && data.ContestStateID == (int)ContestState.Complete){
                somethingChangedToReloadDetails = true;
            }

            // The flag is overwritten on every update, so an update with no transition sets it
            // back to false.
            needFullContestRefresh = somethingChangedToReloadDetails;
            
            // The transition check above must run before this copy, because _contestState is
            // refreshed from the new data right after it.
            Helpers.CopySourceProperties(data, this);

            _contestState = (ContestState)data.ContestStateID;
            _contestPortfolioType = (DraftPortfolioType)PortfolioTypeID;
          
            return somethingChangedToReloadDetails;
        }

        public void UpdateUserTransactionHistory(List<ContestTransactionBase> serverTransactions)
        {
            _userContestant.UpdateUserTransactionHistory(serverTransactions);
        }

        /// <summary>
        /// The transaction must also implement ITransactionInternal or the cast throws
        /// InvalidCastException; cash and holdings are changed locally without a server call.
        /// </summary>
        public void ExecuteTransaction(ITransaction transaction)
        {
            _userContestant.AddTransaction((ITransactionInternal)transaction);
        }


        #region -------IContest Interface----
        string IContest.Name
        {
            get { return Name; }
        }
        int IContest.ContestTypeID
        {
            get { return ContestTypeID; }
        }
        string IContest.Description
        {
            get { return Description; }
        }
        DateTime? IContest.StartTime
        {
            get { return StartTime; }
        }
        DateTime? IContest.EndTime
        {
            get { return EndTime; }
        }
        decimal IContest.StartingCash
        {
            get { return StartingCash; }
        }
        decimal IContest.TopPrize
        {
            get { return TopPrize; }
        }
        decimal IContest.EntryFee
        {
            get { return EntryFee; }
        }
        int IContest.MinPlayersPerTeam
        {
            get { return MinPlayersPerTeam; }
        }
        int IContest.NumberTeams
        {
            get { return NumberTeams; }
        }
        int IContest.MaxNumberEntries
        {
            get { return MaxNumberEntries; }
        }
        int IContest.PlayersPerTeam
        {
            get { return PlayersPerTeam; }
        }
        long? IContest.ChatID
        {
            get { return ChatID; }
            set { ChatID = value; }
        }
        int IContest.EntryCount
        {
            get { return EntryCount; }
        }
        int IContest.ContestantID
        {
            get { return ContestantID; }
            set { ContestantID = value; }
        }
        decimal IContest.MyLastTopPNL
        {
            get { return MyLastTopPNL; }
        }
        int IContest.MyLastTopRank
        {
            get { return MyLastTopRank; }
        }
        decimal IContest.MyTotalWinnings
        {
            get { return MyTotalWinnings; }
        }
        int IContest.MyTotalEntries
        {
            get { return MyTotalEntries; }
        }
        decimal IContest.MyTotalPotentialWinnings
        {
            get { return MyTotalPotentialWinnings; }
        }
        #endregion




        #region -------Public Properties--------

        public int ContestId
        {
            get { return ScheduledContestID; }
        }
        public DateTime TimeLastUpdated { get; set; }
        public ContestState State
        {
            get
            {
                return _contestState;
            }
        }
        public DraftPortfolioType ContestPortfolioType
        {
            get
            {
                return _contestPortfolioType;
            }
        }
        public ContestUserType CurrentContestUserType
        {
            get
            {
                if (_userContestant != null)
                {
                    return ContestUserType.Mine;
                }
                else
                {
                    return ContestUserType.All;
                }
            }
        }

        /// <summary>
        /// Both StartTime and EndTime must have values, otherwise .Value throws. Example: a start
        /// at 10:00 and an end at 12:30 two days later give "2d 2h 30m".
        /// </summary>
        public string GetContestDuration()
        {
            TimeSpan timeDuration = EndTime.Value - StartTime.Value;
            string rez = timeDuration.Days.ToString() + "d " + timeDuration.Hours.ToString()+"h " + timeDuration.Minutes.ToString()+ "m";
            return rez;
        }

        /// <summary>
        /// Set by Update, and by Contests.AddOrUpdateContest for new in-progress contests;
        /// ContestsDataManager clears it when it requests the user's transaction history.
        /// </summary>
        public bool needFullContestRefresh { get; set; }

        public UserContestant UserContestantInfo
        {
            get { return _userContestant; }
        }
        #endregion




        /// <summary>
        /// Any state other than Canceled, Complete and InProgress is shown as Not Started.
        /// </summary>
        public string ContestState2Text(ContestState state)
        {
            if (state == ContestState.Canceled) { return "Canceled"; }
            if (state == ContestState.Complete) { return "Complete"; }
            if (state == ContestState.InProgress) { return "In Progress"; }
            return "Not Started";
        }

        /// <summary>
        /// Set by GetTimeTillStart for a contest that started within the last minute, so callers
        /// can ask the server for the new state.
        /// </summary>
        public bool NeedRefresh { get; set; }

        /// <summary>
        /// Resets NeedRefresh on each call. For a NotStarted contest it returns a days:hh:mm:ss
        /// countdown, for example "1:02:03:04" for 1 day, 2 hours, 3 minutes and 4 seconds; once
        /// the local start has passed it returns "Complete" or "In Progress" from the clock alone,
        /// before the server state changes. Other states return their ContestState2Text label.
        /// </summary>
        public string GetTimeTillStart()
        {
            NeedRefresh = false;
            string rezText = ContestState2Text(_contestState);
            if (_contestState == ContestState.NotStarted)
            {
                // ServerClockSync is added to server times to bring them onto the local clock that
                // DateTime.Now reads.
                DateTime start = StartTime.Value + DataRepositoryManager.instance.ServerClockSync;
                if (start <= DateTime.Now)
                {
                    // it is in progress
                    // but if it started less than one minute ago, request update
                    if (EndTime.Value + DataRepositoryManager.instance.ServerClockSync <= DateTime.Now)
                    {
                        return "Complete";
                    }
                    else if (start > DateTime.Now.AddMinutes(-1))
                    {
                        NeedRefresh = true;
                    }
                    return "In Progress";                   
                }                
                TimeSpan calc = start - DateTime.Now;
                
                rezText = string.Format("{0}:{1}:{2}:{3}", 
                    calc.Days.ToString(), calc.Hours.ToString("00"), calc.Minutes.ToString("00"), calc.Seconds.ToString("00"));
            }
            return rezText;
        }

        /// <summary>
        /// Unlike GetTimeTillStart this ignores the contest state and goes by the end time alone,
        /// using the same days:hh:mm:ss countdown format.
        /// </summary>
        public string GetTimeTillEnd()
        {
            DateTime endTime = EndTime.Value + DataRepositoryManager.instance.ServerClockSync;
            if (endTime <= DateTime.Now)
            {
                return "Complete";
            }

            TimeSpan calc = endTime - DateTime.Now;
            string rezText = string.Format("{0}:{1}:{2}:{3}",
                calc.Days.ToString(), calc.Hours.ToString("00"), calc.Minutes.ToString("00"), calc.Seconds.ToString("00"));
            return rezText;
        }

        /// <summary>
        /// Shows the local start on a 12-hour clock with an AM/PM designator; the designator text
        /// comes from the current culture.
        /// </summary>
        public string GetLocalStartTime()
        {
            DateTime timeToDisplay = StartTime.Value + DataRepositoryManager.instance.ServerClockSync;
            return timeToDisplay.ToString("yyyy-MM-dd hh:mm tt");
        }

        public string GetLocalEndTime()
        {
            DateTime timeToDisplay = EndTime.Value + DataRepositoryManager.instance.ServerClockSync;
            return timeToDisplay.ToString("yyyy-MM-dd hh:mm tt");
        }

        

        /// <summary>
        /// Sums LastPNL over the contestants whose TeamID matches; an empty list or a team with no
        /// members gives 0. Example: members at 150 and -40 give 110.
        /// </summary>
        public decimal CalculateTeamPnL(int teamId, List<OpponentContestant> contestants)
        {
            decimal result = 0;
            foreach (OpponentContestant oc in contestants)
            {
                if (oc.TeamID == teamId)
                {
                    result += oc.LastPNL;
                }
            }
            return result;
        }
    }
}
