/*
 * Notification that carries only what the caller gives it: prefix, ID, style and display text,
 * with an empty property dictionary, since no text is parsed.
 */
namespace TelleDex.DataModel.ChatData
{
    using System.Collections.Generic;

    public class GeneralNotification : INotification
    {
        private NotificationStyle _notificationStyle;
        private string _displayMessage;

        /// <summary>
        /// Unlike the parsed notification types, this one lets the caller choose the style and
        /// prefix; nothing here checks them.
        /// </summary>
        public GeneralNotification(string notificationPrefix, long notificationId, NotificationStyle notificationStyle, string displayMessage)
        {
            _notificationStyle = notificationStyle;
            _displayMessage = displayMessage;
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

    }
}
