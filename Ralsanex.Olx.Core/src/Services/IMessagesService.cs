/*
 * Four SetMessage overloads take either a UserMessageType with params arguments or a ready
 * UserMessageDetail. Each form has a variant with an onAnswer callback that receives a
 * MessageType, and NewMessageToDisplayAsked is the event for listeners.
 */
using Ralsanex.Olx.Core.Models;
using System;

namespace Ralsanex.Olx.Core.Services
{
    public interface IMessagesService
    {
        event EventHandler<MessageEventArgs> NewMessageToDisplayAsked;

        void SetMessage(UserMessageType messageType, params object[] args);

        void SetMessage(UserMessageDetail message);

        void SetMessage(UserMessageType messageType, Action<MessageType> onAnswer, params object[] args);

        void SetMessage(UserMessageDetail message, Action<MessageType> onAnswer);
    }
}
