/*
 * Shows the current message of a user message handler and completes it with the user's answer. A
 * change of CurrentMessage leads HandleMessage to post the new message to the main thread, where
 * ShowMessage sorts it. Toasts are logged and completed with OK, progress messages are logged and
 * left open, a pending confirmation supplies the answer, and any other message becomes an alert.
 * Alert turns the answer flags into one or two buttons, and Complete hands the chosen answer back
 * to the handler, logging any failure.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Ralsanex.Fip.Models.UserMessages;
using Ralsanex.Fip.Resources.Properties.Fip;
using Ralsanex.Mvvm;
using Xamarin.Forms;

namespace FipMobile.UiNew.Pages
{
    /// <summary>
    /// The answer the user gives in a dialog of its own, turned into the message's answer.
    /// </summary>
    public class UserMessageConfirmation
    {
        private readonly Task<string> _answerTask;
        private readonly Func<string, MessageType> _mapAnswer;

        public UserMessageConfirmation(Task<string> answerTask, Func<string, MessageType> mapAnswer)
        {
            _answerTask = answerTask;
            _mapAnswer = mapAnswer;
        }

        /// <summary>
        /// Waits for the answer text and maps it through the given function. A faulted answer task
        /// rethrows when awaited, and Complete catches and logs it.
        /// </summary>
        public async Task<MessageType> GetAnswer()
        {
            return _mapAnswer(await _answerTask);
        }
    }

    /// <summary>
    /// Shows the messages of the user message handler as alerts: the user's answer completes the
    /// message. Toasts are shown without an answer.
    /// </summary>
    public class UserMessageView
    {
        protected readonly IUserMessageHandler _viewModel;
        protected UserMessageDetail _displayedMessage;
        /// <summary>
        /// A confirmation set by a subclass is used once: ShowMessage clears it before completing
        /// the next message that is neither a toast nor a progress message with its answer.
        /// </summary>
        protected UserMessageConfirmation _messageConfirmation;
        private string _title;

        public UserMessageView(IUserMessageHandler viewModel)
        {
            _viewModel = viewModel;
            _viewModel.PropertyChanged += ViewModelOnPropertyChanged;
        }

        public void Initialize(string title)
        {
            _title = title;
        }

        /// <summary>
        /// True while a question whether to overwrite a result waits for its answer.
        /// </summary>
        public bool IsOverwriteMsg()
        {
            var message = _displayedMessage;
            return message != null && !message.IsCompleted &&
                   (message.UserMessageType == UserMessageType.AskTestFlowOverwriteMessage || message.UserMessageType == UserMessageType.AskTestOverwriteMessage);
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IUserMessageHandler.CurrentMessage))
                HandleMessage();
        }

        protected virtual void HandleMessage()
        {
            var message = _viewModel.CurrentMessage;
            // A message raised twice is shown once, because its reference is compared with the
            // last one shown.
            if (message == null || message == _displayedMessage)
                return;

            // The field is set before posting, so a second change for the same message that
            // arrives before the post runs is already filtered out.
            _displayedMessage = message;
            Device.BeginInvokeOnMainThread(() => ShowMessage(message));
        }

        protected virtual void ShowMessage(UserMessageDetail message)
        {
            if (message.UserMessageType == UserMessageType.Toast)
            {
                Toast(message.Message);
                _viewModel.CompleteMessage(message, MessageType.Ok);
                return;
            }

            // A progress message is not completed here, so it stays open in the handler.
            if (message.IsProgress)
            {
                Toast(message.Message);
                return;
            }

            var confirmation = _messageConfirmation;
            _messageConfirmation = null;
            if (confirmation != null)
            {
                Complete(message, confirmation.GetAnswer());
                return;
            }

            Alert(message.UserMessageType, message.Title, message.Message, message.PossibleAnswers);
        }

        protected virtual void Toast(string message)
        {
            Log.LogInfo(this, message);
        }

        /// <summary>
        /// Two answers give a question with both buttons; otherwise one button gives the only
        /// answer, or OK.
        /// </summary>
        protected void Alert(UserMessageType messageType, string title, string message, MessageType answers)
        {
            // Captures the message now, because _displayedMessage can change before the user
            // answers.
            var userMessage = _displayedMessage;
            var choices = GetChoices(answers);
            if (choices.Length >= 2)
            {
                // DisplayAlert returns true for the accept button, which carries the first choice.
                // For example, answers Yes|No give choices [Yes, No], so accept answers Yes and
                // cancel answers No. With three or more flags, only the first two get buttons.
                var question = Application.Current.MainPage.DisplayAlert(title ?? _title, message, GetText(choices[0]), GetText(choices[1]))
                    .ContinueWith(task => task.Result ? choices[0] : choices[1]);
                Complete(userMessage, question);
                return;
            }

            // With no recognised flag, the single button is OK and the answer is OK.
            var answer = choices.Length == 1 ? choices[0] : MessageType.Ok;
            Complete(userMessage, AlertInternal(messageType, message, title ?? _title, GetText(answer)).ContinueWith(task => answer));
        }

        protected virtual Task AlertInternal(UserMessageType messageType, string message, string title = null, string buttonText = "OK")
        {
            return Application.Current.MainPage.DisplayAlert(title, message, buttonText);
        }

        protected string GetText(MessageType messageType)
        {
            switch (messageType)
            {
                case MessageType.Ok:
                    return "OK";
                case MessageType.Cancel:
                    return Ralsanex.Fip.Resources.Properties.Fip.Resources.Cancel;
                default:
                    return FipResources.Get(messageType.ToString());
            }
        }

        private static MessageType[] GetChoices(MessageType answers)
        {
            var choices = new System.Collections.Generic.List<MessageType>();
            // The order of this list fixes the button order: the flag that comes earlier here
            // becomes the accept button.
            foreach (var single in new[] { MessageType.Ok, MessageType.Yes, MessageType.Retry, MessageType.Abort, MessageType.Ignore, MessageType.No, MessageType.Cancel })
            {
                if ((answers & single) == single)
                    choices.Add(single);
            }

            return choices.ToArray();
        }

        /// <summary>
        /// The method is async void, so its failures cannot reach a caller; the catch logs any
        /// exception from the answer or from CompleteMessage instead.
        /// </summary>
        private async void Complete(UserMessageDetail message, Task<MessageType> answer)
        {
            try
            {
                _viewModel.CompleteMessage(message, await answer);
            }
            catch (Exception exception)
            {
                Log.LogException(this, exception);
            }
        }
    }
}
