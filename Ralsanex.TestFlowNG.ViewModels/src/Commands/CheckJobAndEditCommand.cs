/*
 * Extends the edit-job command so that, after the base command runs, the job view model's own
 * select command also runs, which checks the job with the server. The command is enabled only when
 * the parameter is a JobViewModel.
 */
using Ralsanex.TestFlowNG.ViewModels.Jobs;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class CheckJobAndEditCommand : OpenEditJobCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CheckJobAndEditCommand"/> class.
        /// </summary>
        public CheckJobAndEditCommand(ApplicationStates appStates, JobsViewModel jobsViewModel)
            : base(appStates, jobsViewModel)
        {
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            // A parameter that is not a JobViewModel disables the command even where the base
            // would allow it.
            return base.CanExecuteInternal(parameter) && parameter is JobViewModel;
        }

        protected override void ExecuteInternal(object parameter)
        {
            base.ExecuteInternal(parameter);
            var jobViewModel = parameter as JobViewModel;
            if (jobViewModel == null)
            {
                return;
            }

            // Check Job to sync with server
            jobViewModel.SelectCommand.Execute(null);
        }
    }
}
