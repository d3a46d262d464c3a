/*
 * Holds a dialog's texts and collects the user's answer. SetDialogResponse stores Response and
 * then releases the event that WaitResponse blocks on, which lets DialogService.ShowDialogAndWait
 * return. Nothing here resets the event, so once an answer is set, any later WaitResponse returns
 * at once.
 */
#region References
using System;
using System.Linq;
using System.Threading;
#endregion
namespace Ralsanex.Mvvm.Dialog {
    public abstract class DialogInfoBase : IDialogInfo {
        /// <summary>
        /// Manual-reset event that starts unset; it stays set after the first answer.
        /// </summary>
        readonly ManualResetEventSlim _answered = new ManualResetEventSlim(false);

        public string Title { get; set; }
        public string Message { get; set; }
        public string Ok { get; set; }
        public string Cancel { get; set; }
        public string Destroy { get; set; }
        public string[] OtherChoices { get; set; }
        public DialogResponse Response { get; private set; }
        public string OtherResponse { get; private set; }

        /// <summary>
        /// Maps the button text onto the response; a text that matches no button (a dismissed
        /// dialog) counts as Cancel. Releases whoever waits for the answer.
        /// </summary>
        public void SetDialogResponse(string buttonText) {
            // Cleared first so that a text from an earlier Other answer does not remain beside a
            // new answer.
            OtherResponse = null;
            // Buttons are checked in the order Ok, Cancel, Destroy, other choices. If Ok and
            // Cancel share the text "Close", the answer is Ok.
            if(buttonText != null && buttonText == Ok) {
                Response = DialogResponse.Ok;
            }
            else if(buttonText != null && buttonText == Cancel) {
                Response = DialogResponse.Cancel;
            }
            else if(buttonText != null && buttonText == Destroy) {
                Response = DialogResponse.Accept;
            }
            else if(buttonText != null && OtherChoices != null && OtherChoices.Contains(buttonText)) {
                Response = DialogResponse.Other;
                OtherResponse = buttonText;
            }
            else {
                Response = DialogResponse.Cancel;
            }
            // Set only after Response is stored, so the released waiter reads the final answer.
            _answered.Set();
        }

        /// <summary>
        /// Only Ok counts as yes; Accept from the destroy button does not.
        /// </summary>
        public bool IsYesResponse() {
            return Response == DialogResponse.Ok;
        }

        /// <summary>
        /// Blocks until SetDialogResponse is called.
        /// </summary>
        internal void WaitResponse() {
            _answered.Wait();
        }
    }
}
