// Stand-in for the game's HTTP server: group and contest chats, direct messages (delivered as
// general messages, ChatID null) and the poll that also carries contest stats and market data.
using System.Collections.Generic;
using System.Linq;
using TelleDex.ApiModels;

namespace GameServer
{
    class StoredMessage
    {
        public ChatMessageBase Message;
        public int ToUserId; // general messages only
    }

    public partial class ServerState
    {
        const int GroupChat = 1, ContestChat = 2;
        readonly Dictionary<long, ChatInfo> _chats = new Dictionary<long, ChatInfo>();
        readonly List<StoredMessage> _messages = new List<StoredMessage>(); // ascending ids, one sequence for all chats
        long _nextChatId = 1, _nextMessageId = 1;

        ChatInfo NewChat(int type, int? contestId, List<int> members)
        {
            var chat = new ChatInfo { ChatID = _nextChatId++, ChatTypeID = type, ScheduledContestID = contestId, UserIDs = members };
            _chats[chat.ChatID] = chat;
            return chat;
        }

        // Contest chats list the contestants; only group chats are closed to non-members.
        ChatInfo ChatFor(ServerUser u, long id)
        {
            Require(_chats.TryGetValue(id, out var chat), "There is no chat " + id + ".");
            if (chat.ChatTypeID == ContestChat)
                return new ChatInfo { ChatID = id, ChatTypeID = ContestChat, ScheduledContestID = chat.ScheduledContestID,
                    UserIDs = ContestById(chat.ScheduledContestID.Value).Entries.Select(e => e.C.UserID).ToList() };
            Require(chat.UserIDs.Contains(u.Id), "You are not in chat " + id + ".");
            return chat;
        }

        void Post(ServerUser from, long? chatId, int to, string text)
        {
            Require(!string.IsNullOrWhiteSpace(text), "The message is empty.");
            _messages.Add(new StoredMessage
            {
                ToUserId = to,
                Message = new ChatMessageBase { ID = _nextMessageId++, ChatID = chatId, FromUserID = from.Id, FromUserName = from.Name, Message = text, TimePosted = Now }
            });
        }

        void RegisterChat()
        {
            On<TelleDexRequestBase, ChatTypesResponse>("/Chat/Types", (q, u, r) => r.ChatTypes = new List<ChatTypeBase>
            {
                new ChatTypeBase { ChatTypeID = GroupChat, Name = "Group" }, new ChatTypeBase { ChatTypeID = ContestChat, Name = "Contest" }
            }, false);
            // The caller is always a member; a group with the same members is reused.
            On<CreateChatRequest, CreateChatResponse>("/Chat/New", (q, u, r) =>
            {
                var members = (q.UserIDs ?? new List<int>()).Append(u.Id).Distinct().OrderBy(x => x).ToList();
                foreach (var id in members) UserById(id);
                r.ChatInfo = _chats.Values.FirstOrDefault(c => c.ChatTypeID == GroupChat && c.UserIDs.SequenceEqual(members)) ?? NewChat(GroupChat, null, members);
            });
            On<TelleDexRequestBase, UserChatsResponse>("/Chat/MyChats", (q, u, r) =>
                r.ChatList = _chats.Values.Where(c => c.ChatTypeID == GroupChat && c.UserIDs.Contains(u.Id))
                    .Concat(_contests.Values.Where(c => EntryOf(c, u) != null).Select(c => ChatFor(u, c.Info.ChatID.Value)))
                    .OrderBy(c => c.ChatID).ToList());
            On<SendChatMessageRequest, TelleDexResponseBase>("/Chat/SendMessage", (q, u, r) => Post(u, ChatFor(u, q.ChatID).ChatID, 0, q.Message));
            On<SendDirectChatMessageRequest, TelleDexResponseBase>("/Chat/SendDirectMessage", (q, u, r) =>
            {
                Require(q.ToUserID != null || q.ToFacebookID != null, "No recipient was given.");
                var to = q.ToUserID != null ? UserById(q.ToUserID.Value) : _users.Values.FirstOrDefault(x => x.FacebookID == q.ToFacebookID);
                Require(to != null, "No player has the Facebook id " + q.ToFacebookID + ".");
                Post(u, null, to.Id, q.Message);
            });
            // ChatID 0 asks for general messages only; any other chat id adds that chat's messages.
            // Both come after LastReceivedID, in id order, at most MaxMessageCount of them.
            On<req_LatestChatMessages, resp_MessagesAndEvents>("/Chat/LatestMessages", (q, u, r) =>
            {
                long? chatId = q.ChatID == 0 ? (long?)null : ChatFor(u, q.ChatID).ChatID;
                long after = q.LastReceivedID ?? 0;
                r.ChatID = q.ChatID;
                r.MessageList = _messages.Where(m => m.Message.ID > after && (m.Message.ChatID == null ? m.ToUserId == u.Id : m.Message.ChatID == chatId))
                    .Select(m => m.Message).Take(q.MaxMessageCount > 0 ? q.MaxMessageCount : int.MaxValue).ToList();
                r.MyContestStats = _contests.Values.Where(c => EntryOf(c, u) != null)
                    .Select(c => new ContestStat { ContestID = c.Info.ScheduledContestID, TopPlayerID = c.Entries.OrderBy(e => e.C.LastRank).First().C.UserID }).ToList();
                r.MarketData = MarketDataText();
            });
        }
    }
}
