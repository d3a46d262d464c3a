/*
 * Shows toasts and OK/Cancel dialogs and reports the chosen button back through the dialog info. A
 * modal request uses a native Android alert that only its buttons can close. A non-modal request
 * awaits the Xamarin.Forms alert on the current main page.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Ralsanex.Mvvm;
using Ralsanex.Mvvm.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Helper;
using Xamarin.Forms;
using Android.Widget;

namespace Ralsanex.TestFlowNGMobile.App.Services
{
    public class DialogService : IMessageService
    {
        public void ShowToast(string message)
        {
            Toast.MakeText(global::Android.App.Application.Context, message, ToastLength.Long).Show();
        }
        
        public async Task ShowMessageAndWait(IDialogInfo dialogInfo, bool isModalDialog)
        {
            if (isModalDialog)
            {
                var alert = new AlertDialog.Builder(global::Xamarin.Forms.Forms.Context);
                alert.SetTitle(dialogInfo.Title);
                alert.SetMessage(dialogInfo.Message);

                // In the modal branch the task finishes as soon as the dialog is shown, and these
                // button handlers set the response later.
                alert.SetPositiveButton(dialogInfo.Ok, (senderAlert, args) =>
                {
                    dialogInfo.SetDialogResponse(dialogInfo.Ok);
                });

                alert.SetNegativeButton(dialogInfo.Cancel, (senderAlert, args) =>
                {
                    dialogInfo.SetDialogResponse(dialogInfo.Cancel);
                });

                var dialog = alert.Create();
                // Inside this branch both calls get false, so pressing back or tapping outside
                // doesn't close the dialog.
                dialog.SetCancelable(!isModalDialog);
                dialog.SetCanceledOnTouchOutside(!isModalDialog);
                dialog.Show();
            }
            else
            {
                bool answer = await global::Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                                  dialogInfo.Title,
                                  dialogInfo.Message,
                                  dialogInfo.Ok,
                                  dialogInfo.Cancel);
                
                // DisplayAlert returns true for the accept button, which maps to Ok.
                if (answer)
                    dialogInfo.SetDialogResponse(dialogInfo.Ok);
                else
                    dialogInfo.SetDialogResponse(dialogInfo.Cancel);
            }
        }
    }
}
