/*
 * Declares a message service that holds one current message, raises property-change notifications
 * and can be paused and unpaused. Answers come back through callbacks that take MessageType flags.
 */
using System;
using System.ComponentModel;

using Ralsanex.Fip.ApplicationTools;

namespace Ralsanex.Fip.Models.UserMessages
{
	public interface IUserMessageHandler : INotifyPropertyChanged
	{
		UserMessageDetail CurrentMessage
		{
			get;
		}

		void SetMessage(UserMessageType messageType);
		void SetMessage(UserMessageDetail message);
		/// <summary>
		/// Each overload takes either a predefined UserMessageType or a full UserMessageDetail.
		/// </summary>
		void SetMessage(UserMessageType messageType, Action<MessageType> onAnswer);
		void SetMessage(UserMessageDetail message, Action<MessageType> onAnswer);
		void Dismiss(UserMessageDetail message);
		void CompleteMessage(UserMessageDetail message);
		void CompleteMessage(UserMessageDetail message, MessageType answer);
		void Pause();
		void Unpause();
	}
}
