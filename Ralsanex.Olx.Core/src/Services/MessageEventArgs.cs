/*
 * Carries a user message to event handlers together with the callback that receives the chosen
 * answer as a MessageType.
 */
using System;
using Ralsanex.Olx.Core.Models;

namespace Ralsanex.Olx.Core.Services
{
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(UserMessageDetail message, Action<MessageType> onAnswer)
        {
            this.UserMessageDetail = message;
            this.OnAnswer = onAnswer;
        }

        public UserMessageDetail UserMessageDetail { get; set; }
        public Action<MessageType> OnAnswer { get; set; }
    }
}
