/*
 * Contracts for chat notifications, sessions and messages, plus enums for notification style and
 * session type. An IChatSession holds its messages and participant ids as lists and takes new
 * messages through AddChatMessage.
 */
using System;
using System.Collections.Generic;

namespace TelleDex.DataModel.ChatData
{
    public interface INotification
    {
        long NotificationId { get; }
        string NotificationPrefix { get; }
        Dictionary<string, string> NotificationProperties { get; }
        string GetDisplayMessage();
        NotificationStyle GetNotificationStyle();
    }

    public interface IChatSession
    {
        int ChatSessionId { get; }
        ChatSessionType ChatType { get; }
        List<IChatMessage> ChatMessages { get; }
        int ContestId { get; }
        List<int> ChatParticipants { get; }
        void AddChatMessage(IChatMessage chatMessage);
    }

    public interface IChatMessage
    {
        DateTime MessageTime { get; }
        int SpeakerId { get; }
        string MessageText { get; }
    }

    public enum NotificationStyle
    {
        Contest,
        User,
        News,
        Chat
    }

    /// <summary>
    /// Numbering starts at 1, so default(ChatSessionType) is 0 and matches no member.
    /// </summary>
    public enum ChatSessionType
    {
        Group = 1,
        Contest = 2
    }
}
