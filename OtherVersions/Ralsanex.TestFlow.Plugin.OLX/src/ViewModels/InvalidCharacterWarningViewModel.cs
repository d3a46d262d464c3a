/*
 * Backs the invalid-character warning popup: it exposes the localized title, message and OK label,
 * and its single command closes the popup by setting the current popup page to None.
 */
using System.Windows.Input;
using Easy.MessageHub;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class InvalidCharacterWarningViewModel : BaseViewModel
    {
        private readonly ApplicationStates appStates;

        public string InvalidCharacterWarningTitle => Resources.Resources.InvalidCharacterWarningTitle;
        public string InvalidCharacterMessageLong => Resources.Resources.InvalidCharacterMessageLong;
        public string OkInvalidCharacter => Resources.Resources.Ok;
        public ICommand CancelInvalidCharacterCommand { get; }

        public InvalidCharacterWarningViewModel(IMessageHub messageHub, ApplicationStates appStates) : base(messageHub)
        {
            this.appStates = appStates;
            CancelInvalidCharacterCommand = new Command(CancelInvalidCharacter);
        }

        private void CancelInvalidCharacter(object obj)
        {
            // The command argument is ignored; clearing the popup page is what dismisses the
            // warning.
            appStates.CurrentPopupPage = ApplicationStates.PopupPage.None;
        }
    }
}
