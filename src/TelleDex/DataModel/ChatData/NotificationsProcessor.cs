/*
 * Handles notifications that travel as chat messages beginning with "@@". Outgoing, it sends one
 * contest-invite text to each chosen friend and records them in the user's persisted state.
 * Incoming, it scans the general messages in a latest-messages reply, parses the new special ones
 * with the notification types' Try methods, stores them in persisted state and advances the
 * last-handled message ID. It also derives contest-event notifications from a contest's state and
 * times, with no message involved.
 */
namespace TelleDex.DataModel.ChatData
{
    using System;
    using System.Collections.Generic;

    using TelleDex.ApiModels;
    using TelleDex.Common;
    using TelleDex.DataModel.ContestData;

    using UnityEngine;

    public class NotificationsProcessor
    {
        public const string CHAT_PREFIX_FBINVITE = "@@FBFriendInvite:";
        public const string CHAT_PREFIX_CONTESTINVITE = "@@ContestInviteFriend:";
        public const string CHAT_PREFIX_CONTESTEVENT = "@@ContestEvent:";

        /// <summary>
        /// Each prefix above starts with this, so one StartsWith check screens all special messages
        /// before the exact prefix is matched.
        /// </summary>
        public const string SPECIAL_NOTIFICATION_PREFIX = "@@";

        private IDataRepositoryManager _repository;


        public NotificationsProcessor(IDataRepositoryManager repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// The same transfer text goes to every friend, and the send callbacks do nothing with the
        /// reply. Friend IDs are appended to any list already stored for the contest; for a new
        /// contest the given list itself is stored, not a copy.
        /// </summary>
        public void InviteFriendsToContest(IContest contest, List<int> friendIds)
        {
            // Sends a chat message to the selected friends.
            // Message is flagged with a special prefix that this app will recognize when needed.

            // the message is a "pipe" delimited string containing the every item of data we need in the client.

            string transferMessage = ContestInviteNotification.GenerateTransferMessage(contest, _repository.CurrentUser.Username);

            foreach (int friendId in friendIds)
            {
                Debug.Log("sending invite to friend Id " + friendId + ". transferMessage=" + transferMessage);
                GameDataSource._serverProxy.SendDirectChatMessage(friendId, null, transferMessage, (TelleDexResponseBase response) => { });
            }

            // keep track of who we have sent invites, persisted locally
            if (_repository.CurrentUser.PersistedState.UsersInvitedToContest.ContainsKey(contest.ContestId))
            {
                _repository.CurrentUser.PersistedState.UsersInvitedToContest[contest.ContestId].AddRange(friendIds);
            }
            else
            {
                _repository.CurrentUser.PersistedState.UsersInvitedToContest.Add(contest.ContestId, friendIds);
            }

            GameDataSource._userDataManager.UpdateUser(false, null);
        }

        /// <summary>
        /// Ordinary general messages do not move the stored ID; only special ones do, so
        /// GetLatestGeneralMessages asks again from after the last special one.
        /// </summary>
        public void InterceptNotificationsReceivedFromServer(List<ChatMessageBase> messagesFromServer)
        {
            bool itemsHaveBeenHandled = false;

            foreach (ChatMessageBase chatMessage in messagesFromServer)
            {
                if (chatMessage.ChatID.HasValue)
                {
                    // only want general messages
                    continue;
                }

                if (chatMessage.ID <= _repository.CurrentUser.PersistedState.LastGeneralMessageIdReceived)
                {
                    // been processed already.  note that all notifications are processed in order.
                    continue;
                }

                if (!chatMessage.Message.StartsWith(SPECIAL_NOTIFICATION_PREFIX))
                {
                    // not a special message
                    continue;
                }

                // The ID is advanced before parsing, so a message that fails to parse is also
                // marked handled and is not retried on the next reply.
                _repository.CurrentUser.PersistedState.LastGeneralMessageIdReceived = chatMessage.ID;
                itemsHaveBeenHandled = true;

                string transferMessage = chatMessage.Message;

                string errorMessage;
                INotification notification;
                if (this.TryCreateNotification(chatMessage.ID, transferMessage, out notification, out errorMessage))
                {
                    // The raw server message is stored, not the parsed notification; parsing here
                    // only checks it.
                    _repository.CurrentUser.PersistedState.Notifications.Add(chatMessage);
                }
                else
                {
                    // error has occurred.  not much can be done.  log a warning.
                    Debug.LogWarning("Notification sent from server has invalid data: " + transferMessage + " ---- error: " + errorMessage);
                }
            }

            // UpdateUser runs at most once per reply, and only when at least one special message
            // was handled.
            if (itemsHaveBeenHandled)
            {
                GameDataSource._userDataManager.UpdateUser(false, null);
            }
        }

        /// <summary>
        /// Picks the parser by prefix; the prefixes differ, so at most one branch runs. Any other
        /// "@@" prefix, such as the contest-event one, returns false with an empty error.
        /// </summary>
        public bool TryCreateNotification(long notificationId, string transferMessage, out INotification notification, out string errorMessage)
        {
            errorMessage = string.Empty;
            notification = null;
            bool couldCreateNotification = false;

            if (transferMessage.StartsWith(CHAT_PREFIX_FBINVITE))
            {
                UserNotification userNotification;
                if (UserNotification.TryCreateUserNotification(notificationId, transferMessage, out userNotification, out errorMessage))
                {
                    couldCreateNotification = true;
                }

                notification = userNotification;
            }

            if (transferMessage.StartsWith(CHAT_PREFIX_CONTESTINVITE))
            {
                ContestInviteNotification contestInvite;
                if (ContestInviteNotification.TryCreateContestInviteNotification(notificationId, transferMessage, out contestInvite, out errorMessage))
                {
                    couldCreateNotification = true;
                    notification = contestInvite;
                }
                else
                {
                    Debug.LogWarning("Contest Invite Notification has error.  " + errorMessage);
                }
            }

            return couldCreateNotification;
        }

        /// <summary>
        /// Returns a notification only inside one of four five-minute windows around the contest's
        /// start and end. Both bounds are exclusive, and the times are shifted by ServerClockSync
        /// before being compared with DateTime.Now. A contest with no start or end time returns
        /// false.
        /// </summary>
        public bool TryGetContestEventNotification(long notificationId, IContestInternal contest, out INotification notification)
        {
            notification = null;
            bool itemHandled = false;
            ChatMessageBase message = null;

            if (contest.StartTime == null || contest.EndTime == null)
            {
                return false;
            }

            DateTime contestStartTime = contest.StartTime.Value + _repository.ServerClockSync;
            DateTime contestEndTime = contest.EndTime.Value + _repository.ServerClockSync;
            DateTime nowTime = DateTime.Now;

            switch (contest.State)
            {
                case ContestState.NotStarted:
                    // notify if contest is starting within 5 minutes
                    DateTime notificationTime = contestStartTime.AddMinutes(-5);
                    // For a start at 10:00 after the shift, a call at 9:57 matches, while one at
                    // exactly 9:55 or 10:00 does not.
                    if (nowTime > notificationTime && nowTime < contestStartTime)
                    {
                        itemHandled = true;
                        message = new ChatMessageBase { Message = "Contest '" + contest.Name + "' is about to start." };
                    }
                    break;

                case ContestState.InProgress:
                    // notify if contest just started
                    DateTime notificationTimeStart = contestStartTime.AddMinutes(5);
                    if (nowTime > contestStartTime && nowTime < notificationTimeStart)
                    {
                        itemHandled = true;
                        message = new ChatMessageBase { Message = "Contest '" + contest.Name + "' just started." };
                    }

                    // notify if contest is about to end within 5 minutes
                    DateTime notificationTimeStop = contestEndTime.AddMinutes(-5);
                    // If both windows match, as for a contest shorter than ten minutes, this later
                    // check replaces the just-started message with the about-to-end one.
                    if (nowTime > notificationTimeStop && nowTime < contestEndTime)
                    {
                        itemHandled = true;
                        message = new ChatMessageBase { Message = "Contest '" + contest.Name + "' is about to end." };
                    }

                    break;

                case ContestState.Complete:
                    // notify if contest just Ended
                    DateTime notificationTimeEnd = contestEndTime.AddMinutes(5);
                    if (nowTime > contestEndTime && nowTime < notificationTimeEnd)
                    {
                        itemHandled = true;
                        message = new ChatMessageBase { Message = "Contest '" + contest.Name + "' just ended." };
                    }

                    break;
            }
            
            // Only the message text goes into the notification; the ChatMessageBase made above is
            // not kept.
            if (itemHandled) 
            {
                notification = new MyContestEventNotification(notificationId, contest, message.Message);
            }

            return itemHandled;
        }
    }
}
