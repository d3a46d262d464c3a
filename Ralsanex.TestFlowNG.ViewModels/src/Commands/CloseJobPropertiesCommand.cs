using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Command to cancel the current job and close the Job Properties page
    /// </summary>
    public class CloseJobPropertiesCommand : CloseModalPageCommand
    {
        private JobPropertiesViewModel _jobPropertiesViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="CloseJobPropertiesCommand"/> class.
        /// </summary>
        public CloseJobPropertiesCommand(ApplicationStates appStates)
            : base(appStates, ApplicationStates.ModalPage.JobProperties)
        {
        }

        /// <summary>
        /// Initializes the command with current <see cref="JobPropertiesViewModel"/> instance.
        /// </summary>
        public void Initialize(JobPropertiesViewModel jobPropertiesViewModel)
        {
            _jobPropertiesViewModel = jobPropertiesViewModel;
        }

        /// <summary>
        /// Saves the job properties to the <see cref="JobPropertiesViewModel"/> instance and then closes the modal page
        /// </summary>
        protected override void ExecuteInternal(object parameter)
        {
            // The page stays open when UpdateJob returns false, so the user can correct the
            // properties.
            if (_jobPropertiesViewModel.UpdateJob())
            {
                base.ExecuteInternal(parameter);
            }
        }
    }
}
