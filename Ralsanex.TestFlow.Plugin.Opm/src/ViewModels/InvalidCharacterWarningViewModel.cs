/*
 * Backs the invalid-character warning popup with localized title, message and OK text. Its only
 * command closes the popup by setting the application's current popup page to None, not by popping
 * a navigation state.
 */
using System.Windows.Input;
using Easy.MessageHub;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels
{
    public class InvalidCharacterWarningViewModel : Base.BaseViewModel
    {
        private readonly ApplicationStates appStates;

        public ICommand CancelInvalidCharacterCommand { get; }

        public string InvalidCharacterWarningTitle => Resources.Resources.InvalidCharacterWarningTitle;
        public string InvalidCharacterMessageLong => Resources.Resources.InvalidCharacterMessageLong;
        public string OkInvalidCharacter => Resources.Resources.Ok;

        public InvalidCharacterWarningViewModel(IMessageHub messageHub, ApplicationStates appStates)
            : base(messageHub)
        {
            this.appStates = appStates;
            CancelInvalidCharacterCommand = new Command(CancelInvalidCharacter);
        }

        private void CancelInvalidCharacter(object obj)
        {
            // Clearing CurrentPopupPage is what dismisses the popup; no other state is changed.
            appStates.CurrentPopupPage = ApplicationStates.PopupPage.None;
        }
    }
}
