/*
 * Writes a contest invitation as one line of text for a chat message and reads such a line back
 * into a notification. GenerateTransferMessage joins the prefix, six key=value items and the
 * message with '|'. TryCreateContestInviteNotification splits them again, checks that each
 * required key is there once with a value of the right type, and keeps the trimmed strings as
 * NotificationProperties. NotificationsProcessor uses both: the writer when inviting friends, the
 * parser when a message with the contest-invite prefix arrives.
 */
namespace TelleDex.DataModel.ChatData
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    using TelleDex.DataModel.ContestData;

    /// <summary>
    /// Contest invitation that travels as a chat message in the form prefix|key=value
    /// x6|message=text, 8 pipe-separated items with the message, which may hold '|', last.
    /// </summary>
    public class ContestInviteNotification : INotification
    {
        /// <summary>
        /// Keys shared by the writer and the parser; after a successful parse they also look up the
        /// string values in NotificationProperties.
        /// </summary>
        public const string KeyContestId = "contestId";
        public const string KeyContestTypeId = "contestTypeId";
        public const string KeyContestPortfolioTypeId = "contestPortfolioTypeId";
        public const string KeyContestStart = "contestStart";
        public const string KeyContestEnd = "contestEnd";
        public const string KeyInviteDate = "inviteDate";

        private string _messageToDisplay;
        private NotificationStyle _notificationStyle;

        /// <summary>
        /// Only the style is set here; the ID, prefix, properties and display message are filled by
        /// TryCreateContestInviteNotification, so an object made directly has null properties and a
        /// null message.
        /// </summary>
        public ContestInviteNotification()
        {
            _notificationStyle = NotificationStyle.Contest;
        }

        public string NotificationPrefix { get; private set; }

        public long NotificationId { get; private set; }

        public Dictionary<string, string> NotificationProperties { get; private set; }

        /// <summary>
        /// Returns the trimmed text after "message=", or null if parsing has not set it.
        /// </summary>
        public string GetDisplayMessage()
        {
            return _messageToDisplay;
        }

        public NotificationStyle GetNotificationStyle()
        {
            return _notificationStyle;
        }

        /// <summary>
        /// Builds the transfer text parsed by TryCreateContestInviteNotification. StartTime and
        /// EndTime must have values or .Value throws. The contest and user names go in the message,
        /// the last item, so a '|' or '=' in them stays part of the message on parsing.
        /// </summary>
        public static string GenerateTransferMessage(IContest contest, string currentUserName)
        {
            string contestIdKeyValue = string.Format("{0}={1}", KeyContestId, contest.ContestId.ToString());
            string contestTypeIdKeyValue = string.Format("{0}={1}", KeyContestTypeId, contest.ContestTypeID.ToString());
            string contestPortfolioTypeIdKeyValue = string.Format("{0}={1}", KeyContestPortfolioTypeId, ((int)contest.ContestPortfolioType).ToString());
            // Dates are written in the invariant culture, so that a receiver with other regional
            // settings reads them back the same with DateTime.TryParse.
            string contestStartKeyValue = string.Format("{0}={1}", KeyContestStart, contest.StartTime.Value.ToString(CultureInfo.InvariantCulture));
            string contestEndKeyValue = string.Format("{0}={1}", KeyContestEnd, contest.EndTime.Value.ToString(CultureInfo.InvariantCulture));
            // The "d" format gives the short date only, so the invite date carries no time of day.
            string inviteDateKeyValue = string.Format("{0}={1}", KeyInviteDate, DateTime.Now.ToString("d", CultureInfo.InvariantCulture));
            string messageValue = string.Format("{0}={1}", "message", currentUserName + " says: Join me in the contest '" + contest.Name + "'");

            // For contest 12, type 3 and portfolio type 1, the result begins
            // "@@ContestInviteFriend:|contestId=12|contestTypeId=3|contestPortfolioTypeId=1|contestStart=",
            // with the message item last.
            string chatMessage = string.Format(
                "{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}",
                NotificationsProcessor.CHAT_PREFIX_CONTESTINVITE,
                contestIdKeyValue,
                contestTypeIdKeyValue,
                contestPortfolioTypeIdKeyValue,
                contestStartKeyValue,
                contestEndKeyValue,
                inviteDateKeyValue,
                messageValue);
            return chatMessage;
        }
        
        /// <summary>
        /// The out notification is created before any check, so on false it still holds the ID and
        /// prefix but no message or properties; only a true result means it is filled. The prefix
        /// is always set to the contest-invite constant, whatever the text begins with.
        /// </summary>
        public static bool TryCreateContestInviteNotification(
            long notificationId,
            string transferMessage, 
            out ContestInviteNotification contestInviteNotification, 
            out string errorMessage)
        {
            contestInviteNotification = new ContestInviteNotification();
            contestInviteNotification.NotificationId = notificationId;
            contestInviteNotification.NotificationPrefix = NotificationsProcessor.CHAT_PREFIX_CONTESTINVITE;
            errorMessage = string.Empty;

            Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();

            // Item 0 is the prefix, so the loop below starts at index 1. The message is the last
            // item and keeps any '|' of its own.
            string[] chatItems = transferMessage.Split(new[] { '|' }, 8);

            // Fewer than 8 items fails here, for example a line with only the prefix and three
            // items; more than 8 cannot occur because of the split limit.
            if (chatItems.Length != 8)
            {
                errorMessage = string.Format("Notification has {0} items, expected 8.  Message={1}", chatItems.Length, transferMessage);
                return false;
            }

            // Exactly seven items follow the prefix and seven keys are required below, so a
            // repeated or unknown key always leaves some required key missing and the parse fails.
            for (int i = 1; i < chatItems.Length; i++)
            {
                // Only the first '=' splits, so a value such as the message may contain '='.
                string[] itemParts = chatItems[i].Split(new[] { '=' }, 2);

                if (itemParts.Length != 2)
                {
                    errorMessage = "item is not in X=Y format.  Message=" + transferMessage;
                    return false;
                }

                // Keys are compared after trimming, so " contestId" and "contestId" count as the
                // same key.
                if (keyValuePairs.ContainsKey(itemParts[0].Trim()))
                {
                    errorMessage = "item key is repeated.  Message=" + transferMessage;
                    return false;
                }

                keyValuePairs.Add(itemParts[0].Trim(), itemParts[1].Trim());
            }

            string itemValue;
            int itemIntValue;
            // The checks run in a fixed order and the first failure decides the error message.
            // Each number is only checked: itemIntValue is overwritten by the next check and never
            // stored, so NotificationProperties keeps the original strings.
            if (keyValuePairs.TryGetValue(KeyContestId, out itemValue))
            {
                if (!int.TryParse(itemValue, out itemIntValue))
                {
                    errorMessage = "contestId value ('" + itemValue + ") is not a valid integer.  Message=" + transferMessage;
                    return false;
                }
            }
            else
            {
                errorMessage = "Notification missing key 'contestId'. message=" + transferMessage;
                return false;
            }

            if (keyValuePairs.TryGetValue(KeyContestTypeId, out itemValue))
            {
                if (!int.TryParse(itemValue, out itemIntValue))
                {
                    errorMessage = "contestTypeId value ('" + itemValue + ") is not a valid integer.  Message=" + transferMessage;
                    return false;
                }
            }
            else
            {
                errorMessage = "Notification missing key 'contestTypeId'. message=" + transferMessage;
                return false;
            }

            if (keyValuePairs.TryGetValue(KeyContestPortfolioTypeId, out itemValue))
            {
                if (!int.TryParse(itemValue, out itemIntValue))
                {
                    errorMessage = "contestPortfolioTypeId value ('" + itemValue + ") is not a valid integer.  Message=" + transferMessage;
                    return false;
                }
            }
            else
            {
                errorMessage = "Notification missing key 'contestPortfolioTypeId'. message=" + transferMessage;
                return false;
            }
            DateTime itemDateTimeValue;
            // Dates are parsed with the invariant culture to match how GenerateTransferMessage
            // writes them.
            if (keyValuePairs.TryGetValue(KeyInviteDate, out itemValue))
            {
                if (!DateTime.TryParse(itemValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out itemDateTimeValue))
                {
                    errorMessage = "inviteDate value ('" + keyValuePairs[KeyInviteDate] + ") is not a valid date.  Message=" + transferMessage;
                    return false;
                }
            }
            else
            {
                errorMessage = "Notification missing key 'inviteDate'. message=" + transferMessage;
                return false;
            }

            if (keyValuePairs.TryGetValue(KeyContestStart , out itemValue))
            {
                if (!DateTime.TryParse(itemValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out itemDateTimeValue))
                {
                    errorMessage = "contestStart value ('" + keyValuePairs[KeyContestStart] + ") is not a valid date.  Message=" + transferMessage;
                    return false;
                }
            }
            else
            {
                errorMessage = "Notification missing key 'contestStart'. message=" + transferMessage;
                return false;
            }

            if (keyValuePairs.TryGetValue(KeyContestEnd, out itemValue))
            {
                if (!DateTime.TryParse(itemValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out itemDateTimeValue))
                {
                    errorMessage = "contestEnd value ('" + keyValuePairs[KeyContestEnd] + ") is not a valid date.  Message=" + transferMessage;
                    return false;
                }
            }
            else
            {
                errorMessage = "Notification missing key 'contestEnd'. message=" + transferMessage;
                return false;
            }

            // TryGetValue writes straight into the new object's private display field. The message
            // is the only value that is not type-checked, so an empty message passes.
            if (!keyValuePairs.TryGetValue("message", out contestInviteNotification._messageToDisplay ))
            {
                errorMessage = "Notification missing notification message.  Transfer message = " + transferMessage;
                return false;
            }

            // The dictionary holds all seven trimmed values, message included, keyed by the Key
            // constants and "message".
            contestInviteNotification.NotificationProperties = keyValuePairs;
            return true;
        }

    }
}
