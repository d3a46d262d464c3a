/*
 * Switches the job test creation wizard back to its AddIdentifier step. It holds only the wizard
 * view model and is always enabled.
 */
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Returns from the details form to the identifier list without saving.
    /// </summary>
    public class CancelCreateTestCommand : ExecutingDelegateCommand
    {
        private readonly BaseJobTestCreationViewModel baseJobTestCreationViewModel;

        public CancelCreateTestCommand(BaseJobTestCreationViewModel baseJobTestCreationViewModel)
        {
            this.baseJobTestCreationViewModel = baseJobTestCreationViewModel;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return true;
        }

        protected override void ExecuteInternal(object parameter)
        {
            // Setting the step is the whole effect. The test creation model and its identifier
            // list are not touched here.
            baseJobTestCreationViewModel.CurrentJobTestCreationView = JobTestCreationSteps.AddIdentifier;
        }
    }
}
