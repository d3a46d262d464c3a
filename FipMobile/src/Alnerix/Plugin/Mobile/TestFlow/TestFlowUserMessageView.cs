/*
 * Adapts the shared user-message view to run inside the test flow. For messages that need the
 * user, HandleMessage first blocks on the callback's WaitToGetFocus and skips base handling if the
 * wait is cancelled. ShowMessage turns update notices into alerts with test-flow text, answers
 * minor software updates and countdowns on its own, and shows an Ok/Cancel/No choice as an action
 * sheet. Toasts go to the callback, and update alerts get the Yes label on their button.
 */
using Ralsanex.Fip.Models.UserMessages;
using Ralsanex.Fip.Resources.Properties;
using FipMobile.UiNew.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Alnerix.Plugin.Mobile.TestFlow
{
    class TestFlowUserMessageView : UserMessageView
    {
        private readonly ITestFlowFipCallback _testFlowFipCallback;

        public TestFlowUserMessageView(IUserMessageHandler viewModel, ITestFlowFipCallback testFlowFipCallback) : base(viewModel)
        {
            _testFlowFipCallback = testFlowFipCallback;
        }

        protected override void HandleMessage()
        {
            var msgDetails = _viewModel.CurrentMessage;

            // Before handling this messages, we need to call OnFocus and wait until the Test Flow app brings the application to the front and returns
            // (till we get the focus).
            if (msgDetails != null)
            {
                // Toasts and progress messages skip the focus wait, and a null current message
                // goes straight to base handling.
                if (msgDetails.UserMessageType != UserMessageType.Toast &&
                    !msgDetails.IsProgress)
                {
                    if (!_testFlowFipCallback.WaitToGetFocus())
                        //wait is cancelled
                        return;
                }
            }


            base.HandleMessage();
        }

        protected override void ShowMessage(UserMessageDetail message)
        {
            // Removing DontShowAgain turns Yes|No|DontShowAgain into Yes|No, so that option is
            // never passed on and the equality test below sees only the button set.
            MessageType possibleAnswers = message.PossibleAnswers & (~MessageType.DontShowAgain);
            string msg = String.Empty;

            switch (message.UserMessageType)
            {
                case UserMessageType.FipFirmwareUpdateMajor:
                    msg = Ralsanex.Fip.Resources.Properties.Fip.Resources.MajorFirmwareUpgradeMsgTestFlow;
                    //Alert probe, so that test flow can show this message through its APIs
                    Alert(message.UserMessageType, message.Title, msg, MessageType.Ok);

                    break;
                case UserMessageType.FipFirmwareUpdateMinor:
                    msg = Ralsanex.Fip.Resources.Properties.Fip.Resources.MinorFirmwareUpgradeMsgTestFlow;
                    //Alert probe, so that test flow can show this message through its APIs
                    Alert(message.UserMessageType, message.Title, msg, MessageType.Ok); 
                    break;

                case UserMessageType.SoftwareUpdateMinor:
                    // A minor software update is answered Yes at once, without showing anything.
                    _displayedMessage.Complete(MessageType.Yes);
                    break;

                case UserMessageType.SoftwareUpdateMajor:
                    msg = Ralsanex.Fip.Resources.Properties.Fip.Resources.MajorSoftwareUpgradeMsgTestFlow;
                    // Unlike the firmware cases, this alert keeps the message's own answer set
                    // instead of forcing Ok.
                    Alert(message.UserMessageType, message.Title, msg, possibleAnswers);    //Alert probe, so that test flow can show this message through its APIs
                    break;

                case UserMessageType.Countdown:
                    // A countdown is answered No immediately.
                    _displayedMessage.Complete(MessageType.No);
                    break;

                default:
				{
					// Only the exact set Ok|Cancel|No matches, which also includes a message that
					// had DontShowAgain added before it was stripped.
					if (possibleAnswers == (MessageType.Ok | MessageType.Cancel | MessageType.No))
					{
						// The Ok text serves as the sheet's cancel button and also appears in the
						// button list. Picking it maps back to Ok, while any other pick is stored
						// in message.Choice and reported as Yes, so Cancel and No can be told
						// apart only by that text.
						var cancelText = GetText(MessageType.Ok);
						var actionSheetButtons = new string[] {
                        GetText(MessageType.Cancel),
						GetText(MessageType.No),
						cancelText};
						var answerTask = Application.Current.MainPage.DisplayActionSheet(message.Message, cancelText, null, actionSheetButtons);
						_messageConfirmation = new UserMessageConfirmation(answerTask, answer =>
						{
							if (answer == cancelText)
								return MessageType.Ok;
							message.Choice = answer;
							return MessageType.Yes;
						});
					}
				}

				// This is reached for every unlisted type, whether or not an action sheet was set
				// up above.
				base.ShowMessage(message);
				break;
            }
        }

        protected override void Toast(string message)
        {
            // Toasts are handed to the test flow instead of being shown by the base view.
            _testFlowFipCallback.Toast(message);
        }

        protected override Task AlertInternal(UserMessageType messageType, string message, string title = null, string buttonText = "OK")
        {
            // The four update types get the Yes label instead of the passed text; every other type
            // keeps the caller's button text, which defaults to "OK".
            if (messageType == UserMessageType.FipFirmwareUpdateMinor ||
                messageType == UserMessageType.FipFirmwareUpdateMajor ||
                messageType == UserMessageType.SoftwareUpdateMinor ||
                messageType == UserMessageType.SoftwareUpdateMajor)
            {
                buttonText = GetText(MessageType.Yes);
            }

            return base.AlertInternal(messageType, message, title, buttonText);
        }
    }
}
