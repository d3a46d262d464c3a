using Ralsanex.TestFlowNG.ViewModels.Dialog;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Pops a page from the <see cref="ApplicationStates"/> controlling the current pages.
    /// </summary>
    public class PopPageCommand : ExecutingDelegateCommand
    {
        private readonly ApplicationStates _appStates;

        /// <summary>
        /// Initializes a new instance of the <see cref="PopPageCommand"/> class.
        /// </summary>
        public PopPageCommand(ApplicationStates appStates)
        {
            _appStates = appStates;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            // Always enabled; popping is left to ApplicationStates.
            return true;
        }

        protected override void ExecuteInternal(object parameter)
        {
            _appStates.PopPage();
        }
    }
}
