/*
 * Opens the duplicate job popup by setting the current popup page. It is always available except
 * while already executing, and it runs off the UI thread.
 */
using Ralsanex.TestFlowNG.ViewModels.Jobs;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class DuplicateJobCommand: ExecutingDelegateCommand
    {
        private readonly ApplicationStates applicationStates;

        public DuplicateJobCommand(ApplicationStates applicationStates, CommandFactory commandFactory) : base(true)
        {
            this.applicationStates = applicationStates;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return true;
        }

        protected override void ExecuteInternal(object parameter)
        {
            applicationStates.CurrentPopupPage = ApplicationStates.PopupPage.DuplicateJob;
        }
    }
}
