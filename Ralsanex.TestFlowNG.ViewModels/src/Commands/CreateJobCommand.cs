/*
 * Starts creation of a new job: it unloads the currently selected job, then pushes the base job
 * and test creation modal page.
 */
using Ralsanex.TestFlowNG.ViewModels.Jobs;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class CreateJobCommand : OpenModalPageCommand
    {
        private readonly ApplicationStates appStates;
        private readonly JobsViewModel jobsViewModel;
        public CreateJobCommand(ApplicationStates appStates, JobsViewModel jobsViewModel)
            : base(appStates)
        {
            this.appStates = appStates;
            this.jobsViewModel = jobsViewModel;
        }

        /// <summary>
        /// Replaces the base check rather than adding to it, so only the selected page matters
        /// here, not whether a modal page is already open.
        /// </summary>
        protected override bool CanExecuteInternal(object parameter)
        {
            return AppStates.SelectedPage == ApplicationStates.Page.JobList;
        }

        protected override void ExecuteInternal(object parameter)
        {
            jobsViewModel.UnloadSelectedJob();
            appStates.PushModalPage(ApplicationStates.ModalPage.BaseJobTestCreation);
        }
    }
}
