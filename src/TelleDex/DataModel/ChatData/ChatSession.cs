/*
 * Wraps one server ChatInfo as a cached chat session. The constructor copies its ID, type and
 * participant list, and messages are then appended locally through AddChatMessage. ChatDataManager
 * matches sessions by ChatSessionId and by ChatParticipants.
 */
namespace TelleDex.DataModel.ChatData
{
    using System.Collections.Generic;

    using TelleDex.ApiModels;
    using TelleDex.Common;

    using UnityEngine;
    
    public class ChatSession : IChatSession
    {

        #region Member Variables

        private int _chatSessionId;

        private ChatSessionType _chatType;

        private List<IChatMessage> _chatMessages;

        private int _contestId;

        private List<int> _chatParticipants;

        #endregion //Member Variables

        #region Constructors and Initializers

        public ChatSession(ChatInfo serverChatInfo)
        {
            _chatSessionId = (int)serverChatInfo.ChatID;
            // The server's numeric chat type becomes the ChatSessionType value with the same
            // number; ChatDataManager filters sessions on Group.
            _chatType = (ChatSessionType)serverChatInfo.ChatTypeID;
            // Always 0 here; nothing in this class sets it later.
            _contestId = 0;
            _chatMessages = new List<IChatMessage>();

            // The list reference is kept, not copied, so changes to ChatInfo.UserIDs show through
            // ChatParticipants.
            _chatParticipants = serverChatInfo.UserIDs;
        }


        #region Properties

        public int ChatSessionId { get { return _chatSessionId; } }

        public ChatSessionType ChatType { get { return _chatType; } }

        public List<IChatMessage> ChatMessages { get { return _chatMessages; } }

        public int ContestId { get { return _contestId; } }

        public List<int> ChatParticipants { get { return _chatParticipants; } }

        #endregion //Properties

        #endregion //Constructors

        #region IChatSession Implementation

        public void AddChatMessage(IChatMessage chatMessage)
        {
            _chatMessages.Add(chatMessage);
        }

        #endregion //IChatSession Implementation

    }
}
