/*
 * Holds one chat message as a read-only record of speaker ID, text and time; the values are set
 * only by the constructors.
 */
namespace TelleDex.DataModel.ChatData
{
    using System;
    using TelleDex.Common;
    
    public class ChatMessage : IChatMessage
    {

        #region Member Variables

        private DateTime _messageTime;
        private int _speakerId;
        private string _messageText;

        #endregion //Member Variables

        #region Constructors and Initializers

        /// <summary>
        /// Stamps the message with the local clock via DateTime.Now; the three-argument form sets
        /// the time explicitly.
        /// </summary>
        public ChatMessage(int speakerId, string messageText) : this(speakerId, messageText, DateTime.Now)
        {

        }

        public ChatMessage(int speakerId, string messageText, DateTime messageTime)
        {
            _speakerId = speakerId;
            _messageText = messageText;
            _messageTime = messageTime;
        }

        #endregion //Constructors

        #region Properties

        public DateTime MessageTime { get { return _messageTime; } }
        public int SpeakerId { get { return _speakerId; } }
        public string MessageText { get { return _messageText; } }

        #endregion //Properties

    }
}
