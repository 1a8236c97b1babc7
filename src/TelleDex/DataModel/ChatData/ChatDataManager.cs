/*
 * Serves chat requests for the rest of the data model. RequestOperationAction turns each
 * OperationName into a server request through the repository, or answers at once from the local
 * session cache. HandleServerOperationResponse takes the matching server reply, updates the cache
 * or other managers, and passes a result on with sendResponsePackage. Sessions from
 * srv_GetUserChatSessions and CreateGroupChatSession replies build up in one list that later
 * group-chat lookups read. Latest-message replies go first through the NotificationsProcessor,
 * which screens special notification messages and advances the persisted last-handled ID that
 * GetLatestGeneralMessages sends next time.
 */
namespace TelleDex.DataModel.ChatData
{
    using System.Collections.Generic;

    using UnityEngine;

    using TelleDex.Common;
    using TelleDex.ApiModels;

    public class ChatDataManager : DataManagerBase
    {
        #region Member Variables

        /// <summary>
        /// Source of server requests and of the current user's persisted state; the same instance
        /// is handed to the NotificationsProcessor.
        /// </summary>
        private IDataRepositoryManager _repository;

        /// <summary>
        /// Filled from srv_GetUserChatSessions and CreateGroupChatSession responses; entries are
        /// only ever added, and a session already cached with the same ID is not added again.
        /// </summary>
        private List<IChatSession> _chatSessions;

        /// <summary>
        /// Created in the constructor with the same repository; each successful
        /// GetLatestMessagesAndEvents reply passes its message list through it.
        /// </summary>
        public NotificationsProcessor _notificationsProcessor;
        #endregion

        #region Constructors and Initializers

        public ChatDataManager(IDataRepositoryManager repository)
        {
            _repository = repository;

            _chatSessions = new List<IChatSession>();

            _notificationsProcessor = new NotificationsProcessor(_repository);
        }

        public override void Initialize()
        {

        }

        #endregion //Constructors

        #region Operation Functions

        /// <summary>
        /// supportingData is read by key with casts, so a missing key or a value of another type
        /// throws. CreateGroupChatSession needs a List&lt;int&gt; under "chatParticipants".
        /// SendChatMessage needs ints under "chatId" and "speakerId" and a string under "message".
        /// GetLatestMessagesAndEvents needs the keys read by GenerateGetLatestChatMessageRequest.
        /// Operations not listed in the switch are ignored.
        /// </summary>
        public override void RequestOperationAction(OperationName operationName, Dictionary<string, object> supportingData)
        {
            switch (operationName)
            {
                case OperationName.GetChatTypes:
                    _repository.RequestServerOperation(OperationName.GetChatTypes, new TelleDexRequestBase());
                    break;

                case OperationName.srv_GetUserChatSessions:
                    _repository.RequestServerOperation(OperationName.srv_GetUserChatSessions, new TelleDexRequestBase());
                    break;

                case OperationName.GetLatestMessagesAndEvents:
                    GenerateGetLatestChatMessageRequest(supportingData);
                    break;
                
                case OperationName.CreateGroupChatSession:

                    List<int> chatParticipants = (List<int>)supportingData["chatParticipants"];

                    ChatSession existingChatSession;
                    // A cached session with the same set of participants is returned at once as a
                    // success, with no server call. Only otherwise is a new session requested, and
                    // its reply is cached so the next request for the same participants is
                    // answered here.
                    if (this.doesChatExist(chatParticipants, out existingChatSession))
                    {
                        sendResponsePackage(OperationName.CreateGroupChatSession, existingChatSession, OperationResponseStatus.SuccessStatus());
                    }
                    else
                    {
                        _repository.RequestServerOperation(OperationName.CreateGroupChatSession, new CreateChatRequest { UserIDs = chatParticipants });
                    }
                    break;

                case OperationName.SendChatMessage:

                    int chatId = (int)supportingData["chatId"];
                    int messageSpeakerId = (int)supportingData["speakerId"];
                    string messageText = (string)supportingData["message"];

                    //create a local chat message
                    IChatMessage newChatMessage = new ChatMessage(messageSpeakerId, messageText);

                    // Only the chat ID and text go to the server; the server's reply is handled in
                    // the SendChatMessage case of HandleServerOperationResponse.
                    SendChatMessageRequest sendChatMessageRequest = new SendChatMessageRequest
                    {
                        ChatID = chatId,
                        Message = messageText
                    };

                    _repository.RequestServerOperation(OperationName.SendChatMessage, sendChatMessageRequest);

                    break;

                // FindAll returns a new list, so a receiver that changes it leaves the cache as it
                // is, though the session objects in it are shared.
                case OperationName.GetFriendChatSessions:

                    // Every cached group session is passed on as the response.
                    sendResponsePackage(
                        OperationName.GetFriendChatSessions, 
                        _chatSessions.FindAll(x => x.ChatType == ChatSessionType.Group), 
                        OperationResponseStatus.SuccessStatus());
                    
                    break;
            }
        }

        /// <summary>
        /// Each case reads the reply as the type its request expects; the cases without a
        /// sendResponsePackage call only log or update local state.
        /// </summary>
        public override void HandleServerOperationResponse(OperationName operationName, ResponseData ResponseData)
        {
            switch (operationName)
            {
                case OperationName.GetChatTypes:
                    ChatTypesResponse chatTypesResponse = ResponseData.getResponse<ChatTypesResponse>();
                    foreach (ChatTypeBase chatType in chatTypesResponse.ChatTypes)
                    {
                        Debug.Log("Chat type: + " + chatType.ChatTypeID + ": " + chatType.Name);
                    }
                    break;

                // Each session from the server is appended unless one with the same ID is already
                // cached.
                case OperationName.srv_GetUserChatSessions:
                    UserChatsResponse userChatsResponse = ResponseData.getResponse<UserChatsResponse>();
                    List<ChatInfo> serverChatList = userChatsResponse.ChatList;

                    foreach (ChatInfo serverChatInfo in serverChatList)
                    {
                        ChatSession newChatSession = new ChatSession(serverChatInfo);
                        if (!_chatSessions.Exists(x => x.ChatSessionId == newChatSession.ChatSessionId))
                        {
                            _chatSessions.Add(newChatSession);
                        }
                    }
                    break;
                
                    case OperationName.GetLatestMessagesAndEvents:
                        resp_MessagesAndEvents latestMessagesResponse = ResponseData.getResponse<resp_MessagesAndEvents>();

                        // Only on success are notifications, contest stats and market data taken
                        // from the reply; the reply itself is passed on below whether or not it
                        // succeeded, with a status built from it.
                        if (latestMessagesResponse.isSuccess)
                        {
                            // ok, the response from server contains a list of messages and events.  Intercept special notifications
                            // and process those first.  The get latest response will put any special notifications in the MessageList
                            _notificationsProcessor.InterceptNotificationsReceivedFromServer(latestMessagesResponse.MessageList);

                            GameDataSource._repository.MyContestStats = latestMessagesResponse.MyContestStats;

                            // Any exception from the market-data update is caught and dropped
                            // here, so it cannot stop the reply below from being sent; an empty or
                            // null MarketData string skips the update.
                            try
                            {
                                if (!string.IsNullOrEmpty(latestMessagesResponse.MarketData))
                                {
                                    GameDataSource._instrumentsDataManager.UpdateMarketData(latestMessagesResponse.MarketData);
                                }
                            }
                            catch
                            {

                            }
                        }

                        sendResponsePackage(OperationName.GetLatestMessagesAndEvents, latestMessagesResponse, new OperationResponseStatus(latestMessagesResponse));
                        break;

                    case OperationName.CreateGroupChatSession:
                        CreateChatResponse createChatResponse = ResponseData.getResponse<CreateChatResponse>();
                        ChatInfo createdChatInfo = createChatResponse.ChatInfo;
                        ChatSession createdChatSession = new ChatSession(createdChatInfo);
                        // Cached so doesChatExist finds it for later requests with the same
                        // participants.
                        _chatSessions.Add(createdChatSession);
                        sendResponsePackage(OperationName.CreateGroupChatSession, createdChatSession, OperationResponseStatus.SuccessStatus());

                        break;

                    case OperationName.SendChatMessage:
                        // Server has received this and it will send this info to other clients when those clients make a request,
                        // by handling the GetLatestMessagesAndEvents request
                        TelleDexResponseBase sendChatResponse = ResponseData.getResponse<TelleDexResponseBase>();
                        // The payload is null; only the status built from the server reply is
                        // passed on.
                        sendResponsePackage(OperationName.SendChatMessage, null, new OperationResponseStatus(sendChatResponse));
                        break;

            }
        }

        public override void ExecuteIntervalAction()
        {

        }

        /// <summary>
        /// Asks for up to 100 general messages (chat ID 0) after the last ID recorded in persisted
        /// state. InterceptNotificationsReceivedFromServer advances that ID as it handles special
        /// notifications, so the next call starts past them.
        /// </summary>
        public void GetLatestGeneralMessages()
        {
            req_LatestChatMessages messageRequest = new req_LatestChatMessages
            {
                ChatID = 0,
                LastReceivedID = _repository.CurrentUser.PersistedState.LastGeneralMessageIdReceived,
                MaxMessageCount = 100
            };

            _repository.RequestServerOperation(OperationName.GetLatestMessagesAndEvents, messageRequest);
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Builds a latest-messages request for one session. The keys "chatSessionId",
        /// "maxMessageCount" and "lastReceivedId" must all be present in supportingData, though the
        /// last may hold null.
        /// </summary>
        private void GenerateGetLatestChatMessageRequest(Dictionary<string, object> supportingData)
        {
            req_LatestChatMessages request = new req_LatestChatMessages
            {
                ChatID = (int)supportingData["chatSessionId"],
                MaxMessageCount = (int)supportingData["maxMessageCount"],
                LastReceivedID = null
            };

            // A null or 0 lastReceivedId leaves LastReceivedID null; any other value, for example
            // 57, is sent as it is.
            if (supportingData["lastReceivedId"] != null && (int)supportingData["lastReceivedId"] != 0)
            {
                request.LastReceivedID = (int) supportingData["lastReceivedId"];
            }

            _repository.RequestServerOperation(OperationName.GetLatestMessagesAndEvents, request);
        }

        /// <summary>
        /// Finds a cached session whose participants match the given IDs in any order. Sizes must
        /// be equal, and each cached participant must appear in the given list, so [3, 8] matches a
        /// request for [8, 3] but not one for [3, 8, 9]. The first match is returned; with no match
        /// the out value is null and the result false.
        /// </summary>
        private bool doesChatExist(List<int> potentialNewChatParticipants, out ChatSession existingChatSession)
        {
            existingChatSession = null;
            bool didFindChat = false;

            foreach (ChatSession chatSession in _chatSessions)
            {
                if (chatSession.ChatParticipants.Count != potentialNewChatParticipants.Count)
                {
                    continue;
                }

                bool chatParticipantsIsMatch = true;
                foreach (int participantId in chatSession.ChatParticipants)
                {
                    if (!potentialNewChatParticipants.Exists(x => x == participantId))
                    {
                        chatParticipantsIsMatch = false;
                        break;
                    }
                }

                if (chatParticipantsIsMatch)
                {
                    didFindChat = true;
                    existingChatSession = chatSession;
                    break;
                }
            }

            return didFindChat;
        }
        #endregion
    }
}
