/*
 * Queues user messages and shows them one at a time through CurrentMessage. SetMessage adds a
 * message and its optional answer callback under a lock, then ShowNext promotes the head of the
 * queue when nothing is shown and the queue is not paused. Completing or dismissing the current
 * message clears it, raises the change, calls its callback and shows the next one. Property
 * changes and callbacks run outside the lock.
 */
using System;
using System.Collections.Generic;
using Ralsanex.Fip.Models.UserMessages;
using Ralsanex.Fip.Resources.Properties.Fip;
using Ralsanex.Mvvm;

namespace FipApp.ViewModels
{
    /// <summary>
    /// The messages for the user, shown one at a time in the order they were set: CurrentMessage is
    /// the one on display until it is completed or dismissed. While paused no message is shown.
    /// </summary>
    public class UserMessageViewModel : NotifierObject, IUserMessageHandler
    {
        public static readonly string PropertyCurrentMessage = nameof(CurrentMessage);

        /// <summary>
        /// Guards the queue, the callback table and the current message, which several threads may
        /// touch.
        /// </summary>
        private readonly object _lock = new object();
        private readonly Queue<UserMessageDetail> _messages = new Queue<UserMessageDetail>();
        /// <summary>
        /// Callbacks keyed by message; a message set without a callback has no entry.
        /// </summary>
        private readonly Dictionary<UserMessageDetail, Action<MessageType>> _onAnswers = new Dictionary<UserMessageDetail, Action<MessageType>>();
        private UserMessageDetail _currentMessage;
        private bool _paused;

        public UserMessageDetail CurrentMessage
        {
            get { return _currentMessage; }
        }

        public void SetMessage(UserMessageType messageType)
        {
            SetMessage(messageType, null);
        }

        public void SetMessage(UserMessageDetail message)
        {
            SetMessage(message, null);
        }

        public void SetMessage(UserMessageType messageType, Action<MessageType> onAnswer)
        {
            SetMessage(CreateMessage(messageType), onAnswer);
        }

        public void SetMessage(UserMessageDetail message, Action<MessageType> onAnswer)
        {
            lock (_lock)
            {
                // Setting the same message twice replaces its callback and queues it a second
                // time.
                if (onAnswer != null)
                    _onAnswers[message] = onAnswer;

                _messages.Enqueue(message);
            }

            ShowNext();
        }

        public void Dismiss(UserMessageDetail message)
        {
            // Dismissing answers None, while CompleteMessage without an answer gives Ok.
            CompleteMessage(message, MessageType.None);
        }

        public void CompleteMessage(UserMessageDetail message)
        {
            CompleteMessage(message, MessageType.Ok);
        }

        public void CompleteMessage(UserMessageDetail message, MessageType answer)
        {
            message.Complete(answer);
            OnCompleted(message, answer);
        }

        public void Pause()
        {
            // Only stops new messages from being shown; a message already on display stays.
            _paused = true;
        }

        public void Unpause()
        {
            _paused = false;
            ShowNext();
        }

        private UserMessageDetail CreateMessage(UserMessageType messageType)
        {
            var name = messageType.ToString();
            // The enum name decides the answers: a name starting with Ask or ending with Question
            // or Confirmation gets Yes and No, any other name gets Ok.
            var answers = name.StartsWith("Ask") || name.EndsWith("Question") || name.EndsWith("Confirmation") ? MessageType.YesNo : MessageType.Ok;
            // A name ending in Progress, or starting with FipFirmwareUpdateProgress, makes a
            // progress message.
            var isProgress = name.EndsWith("InProgress") || name.EndsWith("Progress") || name.StartsWith("FipFirmwareUpdateProgress");
            return new UserMessageDetail(messageType, null, FipResources.Get(name), answers, isProgress, OnCompleted);
        }

        /// <summary>
        /// The answer goes to the message's callback once, and the next message is shown.
        /// </summary>
        private void OnCompleted(UserMessageDetail message, MessageType answer)
        {
            Action<MessageType> onAnswer;
            bool wasCurrent;
            lock (_lock)
            {
                _onAnswers.TryGetValue(message, out onAnswer);
                _onAnswers.Remove(message);
                // A message completed while still in the queue does not clear the one on display;
                // it loses its callback and stays queued.
                wasCurrent = _currentMessage == message;
                if (wasCurrent)
                    _currentMessage = null;
            }

            if (wasCurrent)
                OnPropertyChanged(PropertyCurrentMessage);

            // The callback runs after the lock is left and after the view learns the message is
            // gone, so it may set another message.
            onAnswer?.Invoke(answer);
            ShowNext();
        }

        private void ShowNext()
        {
            // The change is raised outside the lock: the view may wait there for the host's focus.
            lock (_lock)
            {
                // Returns when paused, when a message is still shown, or when nothing is waiting.
                if (_paused || _currentMessage != null || _messages.Count == 0)
                    return;

                _currentMessage = _messages.Dequeue();
            }

            OnPropertyChanged(PropertyCurrentMessage);
        }
    }
}
