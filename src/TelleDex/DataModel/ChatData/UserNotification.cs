/*
 * Writes and reads the friend-invite text that travels as a chat message. GenerateTransferMessage
 * builds it from the sender's ID and name. TryCreateUserNotification splits it, checks the sender
 * ID and message, and keeps the trimmed values as properties. NotificationsProcessor calls the
 * parser for messages with the friend-invite prefix.
 */
namespace TelleDex.DataModel.ChatData
{
    using System;
    using System.Collections.Generic;

    using TelleDex.Common;

    /// <summary>
    /// Friend invite carried as prefix|fromUserId=N|message=text, 3 pipe-separated items with the
    /// message, which may hold '|', last.
    /// </summary>
    public class UserNotification : INotification
    {
        /// <summary>
        /// Key for the sender's user ID in both the transfer text and NotificationProperties.
        /// </summary>
        public const string keyFromUserId = "fromUserId";

        private NotificationStyle _notificationStyle;
        private string _displayMessage;

        /// <summary>
        /// Style is always User; the display message stays null until TryCreateUserNotification
        /// sets it.
        /// </summary>
        public UserNotification(string notificationPrefix, long notificationId)
        {
            _notificationStyle = NotificationStyle.User;
            this.NotificationId = notificationId;
            this.NotificationPrefix = notificationPrefix;
            this.NotificationProperties = new Dictionary<string, string>();
        }

        public string NotificationPrefix { get; private set; }

        public long NotificationId { get; private set; }

        public Dictionary<string, string> NotificationProperties { get; private set; }

        public string GetDisplayMessage()
        {
            return _displayMessage;
        }

        public NotificationStyle GetNotificationStyle()
        {
            return _notificationStyle;
        }

        /// <summary>
        /// The user name goes in the message, the last item, so a '|' or '=' in it stays part of
        /// the message on parsing.
        /// </summary>
        public static string GenerateTransferMessage(int currentUserId, string currentUserName)
        {
            string keyValue = string.Format("{0}={1}", keyFromUserId, currentUserId.ToString());
            string messageValue = string.Format("{0}={1} has invited you to be friends in the game.'", "message", currentUserName);
            
            // For user 42 the result is "@@FBFriendInvite:|fromUserId=42|message=" followed by the
            // name and the fixed invite wording.
            string chatMessage = string.Format(
                "{0}|{1}|{2}",
                NotificationsProcessor.CHAT_PREFIX_FBINVITE,
                keyValue,
                messageValue);
            return chatMessage;
        }

        /// <summary>
        /// The out object is created with the friend-invite prefix before any check, so on false it
        /// holds only the ID and prefix; only a true result means the message and properties are
        /// filled.
        /// </summary>
        public static bool TryCreateUserNotification(
            long notificationId,
            string transferMessage, 
            out UserNotification userNotification, 
            out string errorMessage)
        {
            userNotification = new UserNotification(NotificationsProcessor.CHAT_PREFIX_FBINVITE, notificationId);
            errorMessage = string.Empty;

            Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();

            string[] chatItems = transferMessage.Split(new[] { '|' }, 3);

            // A split limit of 3 keeps any further '|' inside the message; fewer than 3 items,
            // such as text with no message item, fails here.
            if (chatItems.Length != 3)
            {
                errorMessage = string.Format("Notification has {0} items, expected 3.  Message={1}", chatItems.Length, transferMessage);
                return false;
            }

            for (int i = 1; i < chatItems.Length; i++)
            {
                string[] itemParts = chatItems[i].Split(new[] { '=' }, 2);

                if (itemParts.Length != 2)
                {
                    errorMessage = "item is not in X=Y format.  Message=" + transferMessage;
                    return false;
                }

                // With two items and two required keys, a repeated or unknown key leaves one
                // required key missing, so the parse fails either here or below.
                if (keyValuePairs.ContainsKey(itemParts[0].Trim()))
                {
                    errorMessage = "item key is repeated.  Message=" + transferMessage;
                    return false;
                }

                keyValuePairs.Add(itemParts[0].Trim(), itemParts[1].Trim());
            }

            string itemValue;
            if (keyValuePairs.TryGetValue(keyFromUserId, out itemValue))
            {
                int itemIntValue;
                // The number is only checked; the properties keep its string form.
                if (!int.TryParse(itemValue, out itemIntValue))
                {
                    errorMessage = "fromUserId value ('" + itemValue + ") is not a valid integer.  Message=" + transferMessage;
                    return false;
                }
            }
            else
            {
                errorMessage = "Notification missing key 'fromUserId'. message=" + transferMessage;
                return false;
            }

            // Writes straight into the private display field of the new object.
            if (!keyValuePairs.TryGetValue("message", out userNotification._displayMessage))
            {
                errorMessage = "Notification missing notification message.  Transfer message = " + transferMessage;
                return false;
            }

            userNotification.NotificationProperties = keyValuePairs;
            return true;
        }
    }
}
