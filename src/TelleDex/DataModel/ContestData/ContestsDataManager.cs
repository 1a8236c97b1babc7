/*
 * Coordinates contest data between the server and the client model held in a Contests collection.
 * Initialize queues requests for the contest types and the user's contests; replies come back
 * through HandleServerOperationResponse, which merges contests, fetches transaction histories for
 * contests flagged for a full refresh, applies executed trades and raises DataReady through
 * sendResponsePackage. Trades start from RequestOperationAction, which prices the transaction
 * locally and sends it, while joining a contest goes straight to the server proxy with its own
 * callback.
 */
using TelleDex.ApiModels;
using TelleDex.Common;
using TelleDex.DataModel.PlayerData;
using TelleDex.DataModel.PortfolioData;
using TelleDex.DataModel.TransactionClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelleDex.DataModel.ContestData
{
    public class ContestsDataManager : DataManagerBase, IContestDataManager, IDataManager
    {
        /// <summary>
        /// Created once in the constructor; every other member reads and updates this same
        /// collection.
        /// </summary>
        private IContests _contests;
        private DateTime _timeLatestServerRequest;
        private IDataRepositoryManager _repository;
        private IPortfolioDataManager _portfolioDataManager;
        private DateTime _nextFullContestServerUpdateTime;
        /// <summary>
        /// Null until the srv_GetContestTypes reply arrives.
        /// </summary>
        private List<ContestTypeBase> _contestTypes;

        public ContestsDataManager(IDataRepositoryManager repository)
        {
            this._repository = repository;
            this._contests = new Contests();
        }

        public IContests Contests {
            get { return _contests; }
        }

        public List<ContestTypeBase> ContestTypes
        {
            get { return this._contestTypes; }
        }

        /// <summary>
        /// Both requests go through the repository; DataManagersFactory maps both operation names
        /// to the Contest manager, whose HandleServerOperationResponse handles the replies.
        /// </summary>
        public override void Initialize()
        {                
              _repository.RequestServerOperation(OperationName.srv_GetContestTypes, new TelleDexRequestBase());

            _repository.RequestServerOperation(OperationName.GetMyContests, new TelleDexRequestBase());
        }       



        /// <summary>
        /// Only ExecuteTransaction is acted on; other operations fall through the switch and do
        /// nothing. supportingData must hold an ITransaction under the key "transaction", otherwise
        /// KeyNotFoundException or InvalidCastException is thrown.
        /// </summary>
        public override void RequestOperationAction(OperationName operationName, Dictionary<string, object> supportingData)
        {
            switch (operationName)
            {
                case OperationName.ExecuteTransaction:
                    GenerateExecuteTransactionRequest((ITransaction)supportingData["transaction"]);
                    break;
            }
        }

        public override void ExecuteIntervalAction()
        {
            _contests.ExecuteIntervalAction();
        }

        public override void HandleServerOperationResponse(OperationName operationName, ResponseData ResponseData)
        {
            switch (operationName)
            {
                case OperationName.GetMyContests:
                    MyContestsResponse myContestsResponse = ResponseData.getResponse<MyContestsResponse>();
                    // A failed or empty reply skips the merge but still reports its status below.
                    if (myContestsResponse.isSuccess && myContestsResponse.contests != null)
                    {
                        foreach (MyContestInfo contestData in myContestsResponse.contests)
                        {
                            IContestInternal curContest = _contests.AddOrUpdateContest(contestData);
                            // The flag is cleared before the history request so the same contest
                            // is not fetched again on the next contest list unless another
                            // transition sets it.
                            if (curContest.needFullContestRefresh)
                            {
                                curContest.needFullContestRefresh = false;
                                _repository.RequestServerOperation(OperationName.srv_GetUserContestTransactions,
                                new ContestantsRequest() { ContestID = contestData.ScheduledContestID });
                            }
                        }
                        this._nextFullContestServerUpdateTime = DateTime.Now.AddMinutes(1);
                        _repository.WriteDebug("# contests from server = " + myContestsResponse.contests.Count);
                        DataRepositoryManager.instance.lastContesFinishedCheck = DateTime.Now;

                        // Stored invites for contests not in the collection are removed; ids kept
                        // from earlier replies count too, because nothing here removes contests.
                        _repository.CurrentUser.PersistedState.DeleteObsoleteContestInvites(_contests.GetMyContestIds());
                    }
                    sendResponsePackage(operationName, null, new OperationResponseStatus(myContestsResponse));
                    break;
                case OperationName.srv_GetContestTypes:
                    ContestTypesResponse contestTypesResponse = ResponseData.getResponse<ContestTypesResponse>();
                    this._contestTypes = contestTypesResponse.contestTypes;
                    break;
                case OperationName.ExecuteTransaction:
                    TransactionResponse transactionResponse = ResponseData.getResponse<TransactionResponse>();
                    IContestInternal tradedContest = null;
                    // Success is judged by the status string "success", not by isSuccess as in the
                    // other replies. The contest is found by the id on the returned transaction;
                    // on failure the package carries a null contest.
                    if (transactionResponse.status == "success")
                    {
                        ContestTransactionBase transactionBase = transactionResponse.Transaction;

                        ITransaction transaction = new Transaction(_repository.UserId, transactionBase);
                        tradedContest = (IContestInternal)_contests.GetContestById(transaction.ContestId);
                        
                        tradedContest.ExecuteTransaction(transaction);
                    }                    
                    sendResponsePackage(operationName, tradedContest, new OperationResponseStatus( transactionResponse));
                    break;
                case OperationName.srv_GetPlayersInContest:
                    _repository.WriteDebug("Received players in contest");
                    ContestantsResponse response = ResponseData.getResponse<ContestantsResponse>();
                    sendResponsePackage(operationName, null, new OperationResponseStatus(response));
                    break;
                case OperationName.srv_GetUserContestTransactions:
                    TransactionsResponse transactionsResponse = ResponseData.getResponse<TransactionsResponse>();
                    // The contest id is read from the original request attached to the response,
                    // which must be the ContestantsRequest sent from the GetMyContests branch.
                    int contestId = ((ContestantsRequest)ResponseData.Request).ContestID;
                    // Replaces the contest's whole transaction history and recomputes its cash and
                    // holdings.
                    _contests.UpdateUserTransactionHistory(contestId, transactionsResponse.Transactions);
                    sendResponsePackage(operationName, null, new OperationResponseStatus(transactionsResponse));
                    break;
            }
        }

        #region ------------Public Interface Methods-------

        public IContests GetContests()
        {
            return _contests;
        }

        /// <summary>
        /// Bypasses the repository: the request goes straight to the server proxy, and the lambda
        /// adds the returned contest on success, then raises DataReady under JoinContest with that
        /// contest or null.
        /// </summary>
        public void GenerateJoinContestRequest(int contestId, int portfolioId, int entryCount, bool updatePortfolioBook, int inTeamId,
FullPortfolio portfolio)
        {
            GameDataSource._serverProxy.GetData(OperationName.JoinContest, new JoinContestRequest()
            {
                ContestID = contestId,
                TeamID = inTeamId, // for team based contests
                PortfolioID = portfolioId,
                NumberOfEntries = entryCount,
                UpdatePortfolioBook = updatePortfolioBook,
                portfolio = portfolio
            },
            (op,data) => {
                IContestInternal joinedContest = null;
                JoinContestResponse response = data.getResponse<JoinContestResponse>();
                if (response.isSuccess)
                {
                    joinedContest = this._contests.AddOrUpdateContest(response.Contest);
                }

                sendResponsePackage(OperationName.JoinContest, joinedContest, new OperationResponseStatus(response));
            });
        }


        /// <summary>
        /// The transaction must be the concrete Transaction type, since its price is set through a
        /// cast. The price is the local current instrument price, sent as a double; local holdings
        /// change only after the server confirms, in HandleServerOperationResponse.
        /// </summary>
        private void GenerateExecuteTransactionRequest(ITransaction transaction)
        {
            decimal price = GameDataSource._instruments.GetInstrumentPrice(transaction.Symbol);
            ((Transaction)transaction).SetPrice(price);

            
            TransactionRequest request = new TransactionRequest()
            {
                Transaction = new ContestTransactionBase()
                {
                    ContestID = transaction.ContestId,
                    TransactionType = transaction.CurrentTransactionType,
                    Symbol = transaction.Symbol,
                    Amount = transaction.Shares,
                    Price = (double)transaction.Price
                }
            };
            _repository.RequestServerOperation(OperationName.ExecuteTransaction, request);
        }
        #endregion
    }
}
