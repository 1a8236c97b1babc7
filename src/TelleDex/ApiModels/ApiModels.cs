/*
 * Chat requests and responses. The requests get a user ID and token from TelleDexRequestBase, and
 * the responses get a status from TelleDexResponseBase. [Required] marks the fields a request
 * needs.
 */
using System;
using System.Collections.Generic;
namespace TelleDex.ApiModels
{
    public class ChatMessageBase
    {
        public long ID { get; set; }
        public long? ChatID { get; set; }
        /// <summary>
        /// The sender is a user ID, while a message's ChatID is a nullable long.
        /// </summary>
        public int FromUserID { get; set; }
        public string FromUserName { get; set; }
        public string Message { get; set; }
        public DateTime TimePosted { get; set; }
    }
    public class SendChatMessageRequest : TelleDexRequestBase
    {
        [Required]
        public int ChatID { get; set; }
        [Required]
        public string Message { get; set; }
    }
    public class SendDirectChatMessageRequest : TelleDexRequestBase
    {
        /// <summary>
        /// Both recipient fields are nullable, so either one can be left unset.
        /// </summary>
        public int? ToUserID { get; set; }
        public long? ToFacebookID { get; set; }
        [Required]
        public string Message { get; set; }
    }
    public class req_LatestChatMessages : TelleDexRequestBase
    {
        [Required]
        public int ChatID { get; set; }
        public int MaxMessageCount { get; set; }
        /// <summary>
        /// Nullable, so a request can leave it out.
        /// </summary>
        public long? LastReceivedID { get; set; }
    }
    public class ContestStat
    {
        public int ContestID { get; set; }
        public int TopPlayerID { get; set; }
    }

    public class resp_MessagesAndEvents : TelleDexResponseBase
    {
        public int ChatID { get; set; }
        public List<ChatMessageBase> MessageList { get; set; }
        public List<ContestStat> MyContestStats { get; set; }
        /// <summary>
        /// Market data arrives as a raw string, not as typed fields.
        /// </summary>
        public string MarketData { get; set; }
    }
}
