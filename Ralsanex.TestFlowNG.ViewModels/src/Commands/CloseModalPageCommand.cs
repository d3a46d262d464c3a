using Ralsanex.TestFlowNG.ViewModels.Dialog;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Command to close the current modal page
    /// </summary>
    public class CloseModalPageCommand : ExecutingDelegateCommand
    {
        protected readonly ApplicationStates AppStates;
        /// <summary>
        /// When null, any open modal page can be closed; otherwise only the named page can.
        /// </summary>
        private readonly ApplicationStates.ModalPage? _pageToClose;

        /// <summary>
        /// Initializes a new instance of the <see cref="CloseModalPageCommand"/> class for the current <see cref="ApplicationStates.ModalPage"/>.
        /// Makes the command execute whenever a modal page is shown
        /// </summary>
        public CloseModalPageCommand(ApplicationStates appStates)
            : this(appStates, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloseModalPageCommand"/> class for a specific <see cref="ApplicationStates.ModalPage"/>.
        /// Only makes the command executes if the current modal page is the passed in modal page
        /// </summary>
        protected CloseModalPageCommand(ApplicationStates appStates, ApplicationStates.ModalPage? pageToClose)
        {
            AppStates = appStates;
            _pageToClose = pageToClose;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            if (_pageToClose != null)
            {
                return AppStates.SelectedModalPage == _pageToClose.Value;                
            }

            // With no specific page set, the command is enabled whenever some modal page is shown.
            return AppStates.SelectedModalPage != ApplicationStates.ModalPage.None;
        }

        protected override void ExecuteInternal(object parameter)
        {
            AppStates.PopModalPage();
        }
    }
}
