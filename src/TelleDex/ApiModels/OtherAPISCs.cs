/*
 * Declares the payload shapes for user profile, friend, banking summary and chat calls. Request
 * types derive from TelleDexRequestBase and reply types from TelleDexResponseBase, and [Required]
 * marks the lists and user object a request must carry. ServerProxy serializes request objects
 * such as FriendRequest to JSON with Newtonsoft defaults, so property names are the wire field
 * names.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using TelleDex.DataModel;

namespace TelleDex.ApiModels
{    
    public class UserResponse : TelleDexResponseBase
    {
        public UserInfo user { get; set; }
    }

    public class UserRequest : TelleDexRequestBase
    {
        [Required]
        public UserInfo user { get; set; }

        public string newPassword { get; set; }
    }

    public class PlayerProfileBase
    {
        public int UserID { get; set; }

        public string Username { get; set; }

        public string Country { get; set; }

        /// <summary>
        /// Avatar image data carried as Base64 text inside the JSON reply.
        /// </summary>
        public string AvatarBase64 { get; set; }
    }

    public class PlayerProfilesRequest : TelleDexRequestBase
    {
        [Required]
        public List<int> UserIDs { get; set; }
    }

    public class PlayerProfilesResponse : TelleDexResponseBase
    {
        public List<PlayerProfileBase> Profiles { get; set; }
    }

    
    public class FriendsResponse : TelleDexResponseBase
    {
        public List<int> UserIDs { get; set; }        
    }

    /// <summary>
    /// FriendID is the other user's ID; ServerProxy.AddFriend sends this type.
    /// </summary>
    public class FriendRequest : TelleDexRequestBase
    {
        public int FriendID { get; set; }
    }

    public class BankingSummaryBase
    {
        /// <summary>
        /// The Display names are the labels that data-annotation aware views show for these
        /// amounts; decimal keeps the money values exact in base ten.
        /// </summary>
        [Display(Name = "Current Balance")]
        public decimal CurrentBalance { get; set; }

        [Display(Name = "Total Winnings")]
        public decimal TotalWinnings { get; set; }

        [Display(Name = "Total Deposits")]
        public decimal TotalDeposits { get; set; }

        [Display(Name = "Total Withdrawals")]
        public decimal TotalWithdrawals { get; set; }
    }

    public class BankingSummaryResponse : TelleDexResponseBase
    {
        public BankingSummaryBase BankingSummary { get; set; }
    }

    public class ChatTypeBase
    {
        public int ChatTypeID { get; set; }

        public string Name { get; set; }
    }

    public class ChatTypesResponse : TelleDexResponseBase
    {
        public List<ChatTypeBase> ChatTypes { get; set; }
    }

    public class ChatBase
    {
        public long ChatID { get; set; }

        public int ChatTypeID { get; set; }

        /// <summary>
        /// Nullable, so a chat may be tied to no scheduled contest.
        /// </summary>
        public int? ScheduledContestID { get; set; }
    }

    public class ChatInfo : ChatBase
    {
        [Required]
        public List<int> UserIDs { get; set; }
    }

    /// <summary>
    /// Carries only the member IDs; the chat ID and chat type come back in the ChatInfo of
    /// CreateChatResponse.
    /// </summary>
    public class CreateChatRequest : TelleDexRequestBase
    {
        [Required]
        public List<int> UserIDs { get; set; }
    }

    public class CreateChatResponse : TelleDexResponseBase
    {
        public ChatInfo ChatInfo { get; set; }
    }

    public class UserChatsResponse : TelleDexResponseBase
    {
        public List<ChatInfo> ChatList { get; set; }
    }

}
