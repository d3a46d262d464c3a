/*
 * Carries one question or notice for the user and reports the answer once. The constructor fixes
 * the kind, texts, offered answers, progress flag and callback; Complete records the answer and
 * passes it on, and Choice is the only property writable from outside.
 */
using System;

namespace Ralsanex.Fip.Models.UserMessages
{
    /// <summary>
    /// A message shown to the user with the answers it offers; Complete hands the chosen answer to
    /// whoever asked.
    /// </summary>
    public class UserMessageDetail
    {
        private readonly Action<UserMessageDetail, MessageType> _onComplete;

        public UserMessageDetail(UserMessageType userMessageType, string title, string message, MessageType possibleAnswers, bool isProgress, Action<UserMessageDetail, MessageType> onComplete)
        {
            UserMessageType = userMessageType;
            Title = title;
            Message = message;
            PossibleAnswers = possibleAnswers;
            IsProgress = isProgress;
            _onComplete = onComplete;
        }

        public UserMessageType UserMessageType { get; private set; }

        public bool IsProgress { get; private set; }

        public MessageType PossibleAnswers { get; private set; }

        public string Title { get; private set; }

        public string Message { get; private set; }

        public string Choice { get; set; }

        public MessageType Answer { get; private set; }

        public bool IsCompleted { get; private set; }

        public void Complete(MessageType answer)
        {
            // Only the first Complete counts: later calls change neither Answer nor call the
            // callback again.
            if (IsCompleted)
                return;

            // Marked completed before the callback runs, so a callback that calls Complete again
            // is ignored.
            IsCompleted = true;
            Answer = answer;
            // With no callback the answer is only recorded.
            _onComplete?.Invoke(this, answer);
        }
    }
}
