/*
 * Closes the current popup page by calling PopupPopPage. It is always available apart from while
 * running, and it runs on the calling thread.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class PopPopupPageCommand : ExecutingDelegateCommand
    {
        readonly ApplicationStates _appStates;

        public PopPopupPageCommand(ApplicationStates appStates)
        {
            _appStates = appStates;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return true;
        }

        protected override void ExecuteInternal(object parameter)
        {
            _appStates.PopupPopPage();
        }
    }
}
