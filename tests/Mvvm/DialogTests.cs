/*
 * Checks that ShowDialogAndWait blocks until a response is set from another thread, and how the
 * button text passed to SetDialogResponse maps to a DialogResponse. The Ok text maps to Ok, the
 * Cancel text to Cancel and the Destroy text to Accept. An entry of OtherChoices maps to Other,
 * with its text kept in OtherResponse, and null maps to Cancel.
 */
using System.Threading;
using Ralsanex.Mvvm.Dialog;
using Xunit;

namespace TestFlowMobile.Tests.Mvvm
{
    /// <summary>
    /// A dialog shown and waited for, answered later from another thread as the UI answers it.
    /// </summary>
    public class DialogTests
    {
        private class Info : DialogInfoBase
        {
            public Info()
            {
                Title = "More";
                Ok = "Delete";
                Cancel = "Cancel";
                Destroy = "Remove job";
                OtherChoices = new[] { "Comment", "Duplicate" };
            }
        }

        private class Service : DialogService<string>
        {
            private readonly string _button;
            public Service(string button) { _button = button; }

            public override IDialogInfo GetDialogInfo(string message) => new Info { Message = message };

            public override void ShowDialog(IDialogInfo dialogInfo)
            {
                // The answer arrives on a new thread after 50 ms, so ShowDialogAndWait has to wait
                // for it rather than find it already set.
                new Thread(() => { Thread.Sleep(50); dialogInfo.SetDialogResponse(_button); }).Start();
            }
        }

        [Theory]
        [InlineData("Delete", DialogResponse.Ok, null)]
        [InlineData("Cancel", DialogResponse.Cancel, null)]
        [InlineData("Remove job", DialogResponse.Accept, null)]
        [InlineData("Duplicate", DialogResponse.Other, "Duplicate")]
        [InlineData(null, DialogResponse.Cancel, null)]
        public void WaitReturnsTheAnswerOfThePressedButton(string button, DialogResponse response, string other)
        {
            IDialogInfo answer = new Service(button).ShowDialogAndWait("Delete the job?");

            Assert.Equal("Delete the job?", answer.Message);
            Assert.Equal(response, answer.Response);
            Assert.Equal(other, answer.OtherResponse);
            // IsYesResponse is true only for the Ok response.
            Assert.Equal(response == DialogResponse.Ok, answer.IsYesResponse());
        }
    }
}
