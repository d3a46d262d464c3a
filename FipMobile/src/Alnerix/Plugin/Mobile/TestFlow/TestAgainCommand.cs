/*
 * Command derived from ValidStateCommand that receives the tests subject and the user-message
 * handler through its constructor and keeps both in read-only fields.
 */
using Ralsanex.Fip.ViewModels.Models;
using Ralsanex.Fip.ViewModels.Services;
using Ralsanex.Fip.Models.UserMessages;
using Ralsanex.Fip.Resources.Properties;
using Xamarin.Forms;
using Ralsanex.Fip.ViewModels.Models.Commands;
using Ralsanex.Fip.ViewModels.Commands;

namespace Alnerix.Plugin.Mobile.TestFlow
{
    class TestAgainCommand : ValidStateCommand
    {
        private readonly TestsSubject _testSubject;
        private readonly IUserMessageHandler _userMessage;

        public TestAgainCommand(TestsSubject testSubject, IUserMessageHandler userMessage)
        {
            _testSubject = testSubject;
            _userMessage = userMessage;
        }

        public override void Execute(object parameter)
        {
        }
    }

}
