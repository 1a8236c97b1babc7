/*
 * Builds the client's set of data managers and the table that routes each server operation to one
 * of them. CreateDataManagers makes one new instance of each of the seven managers, all sharing
 * the same repository. CreateOperationDataManagerMapping returns a fresh dictionary on every call,
 * with each operation name appearing once.
 */
using TelleDex.Common;
using TelleDex.DataModel.BankingData;
using TelleDex.DataModel.ChatData;
using TelleDex.DataModel.ContestData;
using TelleDex.DataModel.InstrumentData;
using TelleDex.DataModel.PlayerData;
using TelleDex.DataModel.PortfolioData;
using System.Collections.Generic;
using TelleDex.DataModel.UserData;

namespace TelleDex.DataModel
{
    public static class DataManagersFactory
    {       
        /// <summary>
        /// Each call creates new managers; two calls give independent managers with separate data,
        /// for example two separate contest collections.
        /// </summary>
        public static Dictionary<DataManagerName, IDataManager> CreateDataManagers(IDataRepositoryManager repository)
        {
            return new Dictionary<DataManagerName, IDataManager>
            {
                { DataManagerName.Player,  new PlayersDataManager(repository) },
                { DataManagerName.User, new UserDataManager(repository) },
                { DataManagerName.Instrument, new InstrumentsDataManager(repository) },
                { DataManagerName.Portfolio, new PortfoliosDataManager(repository)},
                { DataManagerName.Contest, new ContestsDataManager(repository)},
                { DataManagerName.Chat, new ChatDataManager(repository)},
                { DataManagerName.Banking, new BankingDataManager(repository)}
            };
        }

        /// <summary>
        /// Every operation name is a dictionary key here, so adding a duplicate entry makes the
        /// collection initializer throw ArgumentException when the method runs. The Contest entries
        /// include the operations whose replies ContestsDataManager handles, such as GetMyContests,
        /// ExecuteTransaction and srv_GetUserContestTransactions.
        /// </summary>
        public static Dictionary<OperationName, DataManagerName> CreateOperationDataManagerMapping()
        {            
            return new Dictionary<OperationName, DataManagerName>()
            {
                { OperationName.RegisterUser, DataManagerName.User},                
                { OperationName.Login, DataManagerName.User},
                { OperationName.GetUser, DataManagerName.User},
                { OperationName.AddFriend, DataManagerName.User},
                { OperationName.Logout, DataManagerName.User},
                { OperationName.GetFriendList, DataManagerName.User},
                { OperationName.UpdateUser, DataManagerName.User},

                { OperationName.GetPlayers, DataManagerName.Player},

                { OperationName.GetContestList, DataManagerName.Contest},
                { OperationName.srv_GetContestTypes, DataManagerName.Contest},
                { OperationName.srv_GetPlayersInContest, DataManagerName.Contest},
                { OperationName.JoinContest, DataManagerName.Contest},
                { OperationName.ExecuteTransaction, DataManagerName.Contest},
                { OperationName.srv_GetUserContestTransactions, DataManagerName.Contest},
                { OperationName.GetMyContests, DataManagerName.Contest},

                { OperationName.GetDraftPortfolios, DataManagerName.Portfolio},
                { OperationName.srv_GetPortfolioTypes, DataManagerName.Portfolio},
                { OperationName.CreateDraftPortfolio, DataManagerName.Portfolio},
                { OperationName.SaveDraftPortfolio, DataManagerName.Portfolio},
                { OperationName.DeleteDraftPortfolio, DataManagerName.Portfolio},

                { OperationName.GetSelectedInstruments, DataManagerName.Instrument},
                { OperationName.GetMarketData, DataManagerName.Instrument},
                { OperationName.GetInstruments, DataManagerName.Instrument},
                { OperationName.GetKVPortfolios, DataManagerName.Instrument},
                

                { OperationName.GetChatTypes, DataManagerName.Chat},             
                { OperationName.srv_GetUserChatSessions, DataManagerName.Chat},                
                { OperationName.GetLatestMessagesAndEvents, DataManagerName.Chat},
                { OperationName.SendChatMessage, DataManagerName.Chat},
                { OperationName.GetFriendChatSessions, DataManagerName.Chat},
                { OperationName.CreateGroupChatSession, DataManagerName.Chat},

                { OperationName.DepositCC, DataManagerName.Banking},
                { OperationName.BankingSummary, DataManagerName.Banking},


            };
        }
    }
}
