using Android.Widget;
using Ralsanex.Mvvm;
using Ralsanex.Mvvm.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Dialog
{
    /// <summary>
    /// Android-specific implementation of the TestFlow dialog service
    /// </summary>
    public class TestFlowDialogServiceXamarin : TestFlowDialogService
    {
        /// <summary>
        /// Handles the dialogs that offer both OK and Cancel.
        /// </summary>
        private IMessageService messageService;

        /// <summary>
        /// Creates the dialog service, injecting a platform-specific <see cref="IMessageService"/>
        /// </summary>
        /// <param name="messageService">the platform-specific message service</param>
        public TestFlowDialogServiceXamarin(IMessageService messageService)
        {
            this.messageService = messageService;
        }

        /// <summary>
        /// Displays a dialog on the screen
        /// </summary>
        /// <param name="dialogInfo">subclass of <see cref="IDialogInfo"/> that indicates what kind of dialog
        /// to display</param>
        public override void ShowDialog(IDialogInfo dialogInfo)
        {
            // Returns right away; the dialog runs later on the UI thread and ShowDialog never
            // waits for the user's answer.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ShowDialogPrivate(dialogInfo);
            });
        }

        /// <summary>
        /// Extra choices win over OK/Cancel; otherwise the dialog type comes from which of Ok and
        /// Cancel are non-empty.
        /// </summary>
        private async Task ShowDialogPrivate(IDialogInfo dialogInfo)
        {
            if (dialogInfo.OtherChoices != null && dialogInfo.OtherChoices.Any())
            {
                await DisplayActionSheet(dialogInfo);
            }
            else
            {
                bool hasCancel = !String.IsNullOrEmpty(dialogInfo.Cancel);
                bool hasOk = !String.IsNullOrEmpty(dialogInfo.Ok);
                if (hasCancel && hasOk)
                {
                    await DisplayOkCancelDialog(dialogInfo);
                }
                else if (hasCancel)
                {
                    // A single button dialog reports that button's text as the response, whether
                    // it came from Cancel or Ok.
                    await DisplayCancelDialog(dialogInfo, dialogInfo.Cancel);
                }
                else if (hasOk)
                {
                    await DisplayCancelDialog(dialogInfo, dialogInfo.Ok);
                }
                else
                {
                    // Having neither extra choices, Ok nor Cancel is an error, raised inside the
                    // UI-thread callback.
                    throw new Exception("invalid IDialogInfo");
                }
            }
        }

        private async Task DisplayCancelDialog(IDialogInfo dialogInfo, string cancel)
        {
            // The response is set only after the user dismisses the alert.
            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(dialogInfo.Title, dialogInfo.Message, cancel);

            dialogInfo.SetDialogResponse(cancel);
        }

        private async Task DisplayOkCancelDialog(IDialogInfo dialogInfo)
        {
           // The cast throws if the dialog info is not a TestFlowDialogService.DialogInfo.
           TestFlowDialogService.DialogInfo info = (DialogInfo)dialogInfo;
           messageService.ShowMessageAndWait(dialogInfo, info.IsModalDialog);
        }

        private async Task DisplayActionSheet(IDialogInfo dialogInfo)
        {
            // The response is the text of the chosen button, including the cancel or destroy text.
            string buttonSelected = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet(dialogInfo.Title,
                dialogInfo.Cancel, dialogInfo.Destroy, dialogInfo.OtherChoices);
            dialogInfo.SetDialogResponse(buttonSelected);
        }

        private async Task DisplayPopupPage(Rg.Plugins.Popup.Pages.PopupPage page)
        {
            try
            {
                // Pushes only when no popup is open, so a second progress popup is dropped while
                // another is showing.
                if (PopupNavigation.Instance.PopupStack.Count == 0)
                {
                    await PopupNavigation.Instance.PushAsync(page, true);
                }
            }
            catch (Exception exc)
            {
                // Popup navigation errors are written to the console and not passed on to the
                // caller.
                Console.WriteLine(exc.Message);
            }
        }

        /// <summary>
        /// Displays a cancelable progress indicator on the screen.  The app is blocked
        /// until handle.Cancel should be called
        /// </summary>
        /// <param name="message">the message to describe the progress to display</param>
        /// <returns>an <see cref="IProgressHandle"/> used to cancel the displayed progress indicator</returns>
        public override IProgressHandle DisplayProgress(string message)
        {
            // Waits by default, giving the popup time to appear before work goes on.
            return DisplayProgress(message, true);
        }

        /// <summary>
        /// Displays a cancelable progress indicator on the screen, providing the option
        /// to instruct the implementation to not wait for the progress indicator to be displayed
        /// before returning to the caller
        /// </summary>
        /// <param name="message">the message to describe the progress to display</param>
        /// <param name="wait">whether to wait until the progress indication is displayed</param>
        /// <returns></returns>
        public override IProgressHandle DisplayProgress(string message, bool wait)
        {
            // The popup is returned as the handle whether or not it has been shown yet; Displayed
            // is set only after the push completes.
            LoadingPopup popup = new LoadingPopup(message);

            TaskRunner.Current.RunOnUiThread(async () =>
            {
                await DisplayPopupPage(popup);
                popup.Displayed = true;
            });

            // Sleeps a fixed 250 ms and does not check whether the popup actually appeared.
            if (wait)
            {
                // give a quarter second for progress be displayed
                TaskRunner.Current.Sleep(250);
            }

            return popup;
        }

        /// <summary>
        /// Displays a "toast", a transitory display of a message
        /// </summary>
        /// <param name="message">the message to display</param>
        public override void ShowToast(string message)
        {
            // Long toast duration; this shows on the UI thread because Android toasts need a
            // thread with a looper.
            TaskRunner.Current.RunOnUiThread(() =>
                    Toast.MakeText(Forms.Context, message, ToastLength.Long).Show()
            );
        }
    }
}
