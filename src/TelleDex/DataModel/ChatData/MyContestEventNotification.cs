/*
 * Notification for a timed event in one of the user's contests.
 * NotificationsProcessor.TryGetContestEventNotification builds it from a contest and a ready-made
 * message, with no text parsing involved.
 */
namespace TelleDex.DataModel.ChatData
{
    using System.Collections.Generic;

    using TelleDex.DataModel.ContestData;

    public class MyContestEventNotification : INotification
    {
        public const string KeyContestId = "contestId";
        public const string KeyContestTypeId = "contestTypeId";
        public const string KeyContestPortfolioTypeId = "contestPortfolioTypeId";
        
        private string _messageToDisplay;
        private NotificationStyle _notificationStyle;
        private IContest _contest;

        /// <summary>
        /// Properties hold the contest's IDs as strings under the same key names as
        /// ContestInviteNotification, with the portfolio type as its enum number, so the IDs can be
        /// read the same way from both types. No date keys are stored.
        /// </summary>
        public MyContestEventNotification(long notificationId, IContestInternal contest, string displayMessage)
        {
            _notificationStyle = NotificationStyle.Contest;
            this.NotificationPrefix = NotificationsProcessor.CHAT_PREFIX_CONTESTEVENT;
            this.NotificationId = notificationId;
            this.NotificationProperties = new Dictionary<string, string>();

            this.NotificationProperties.Add(KeyContestTypeId, contest.ContestTypeID.ToString());
            this.NotificationProperties.Add(KeyContestId, contest.ContestId.ToString());
            this.NotificationProperties.Add(KeyContestPortfolioTypeId, ((int)contest.ContestPortfolioType).ToString());

            _messageToDisplay = displayMessage;
            _contest = contest;
        }

        public string NotificationPrefix { get; private set; }

        public long NotificationId { get; private set; }

        public Dictionary<string, string> NotificationProperties { get; private set; }

        public string GetDisplayMessage()
        {
            return _messageToDisplay;
        }

        public NotificationStyle GetNotificationStyle()
        {
            return _notificationStyle;
        }
    }
}
