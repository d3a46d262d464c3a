using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Command to cancel the self assignment and close the popup page
    /// </summary>
    public class CloseSelfAssignCommand : PopPopupPageCommand
    {
        private SelfAssignJobViewModel _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="CloseSelfAssignCommand"/> class.
        /// </summary>
        public CloseSelfAssignCommand(ApplicationStates appStates):base(appStates)
        {
        }

        /// <summary>
        /// Initializes the command with current <see cref="SelfAssignJobViewModel"/> instance.
        /// </summary>
        public void Initialize(SelfAssignJobViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// Marks the job assignment as cancelled and closes the popup page.
        /// </summary>
        /// <param name="parameter"></param>
        protected override void ExecuteInternal(object parameter)
        {
            // The cancel flag is set before the popup closes, so whoever observes the close can
            // tell a cancel from a confirmed assignment.
            _viewModel.IsJobAssignCancel = true;
            base.ExecuteInternal(parameter);
        }
    }
}
