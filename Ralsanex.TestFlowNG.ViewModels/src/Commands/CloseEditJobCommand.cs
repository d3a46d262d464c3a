/*
 * Closes the job editing modal page after clearing the checked state of the jobs, so no job stays
 * marked once editing ends; closing itself is left to CloseModalPageCommand.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNG.ViewModels.Jobs;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class CloseEditJobCommand : CloseModalPageCommand
    {
        private JobsViewModel jobsViewModel;
        public CloseEditJobCommand(ApplicationStates appStates, JobsViewModel jobsViewModel )
            : base(appStates)
        {
            this.jobsViewModel = jobsViewModel;
        }

        protected override void ExecuteInternal(object parameter)
        {
            jobsViewModel.UncheckedJobs();
            base.ExecuteInternal(parameter);
        }
    }
}
