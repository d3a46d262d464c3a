using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNGMobile.App.Interface;

namespace Ralsanex.TestFlowNGMobile.App.Commands
{
    /// <summary>
    /// The back action on a page: pops the navigation stack, or opens the side menu when nothing
    /// can be popped.
    /// </summary>
    internal class GoBackCommand : ExecutingDelegateCommand
    {
        private readonly INavigator _navigator;

        public GoBackCommand(INavigator navigator)
        {
            _navigator = navigator;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return true;
        }

        protected override void ExecuteInternal(object parameter)
        {
            _navigator.PresentMenu();
        }
    }
}
