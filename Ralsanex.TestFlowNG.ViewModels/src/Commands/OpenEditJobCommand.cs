/*
 * Opens the job edition modal page from the job list, first calling UncheckedJobs on the jobs view
 * model.
 */
using Ralsanex.TestFlowNG.ViewModels.Jobs;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class OpenEditJobCommand : OpenModalPageCommand
    {
        private readonly JobsViewModel _jobsViewModel;

        public OpenEditJobCommand(ApplicationStates appStates, JobsViewModel jobsViewModel)
            : base(appStates)
        {
            _jobsViewModel = jobsViewModel;
        }

        /// <summary>
        /// Overrides the base rule, so only the job list being the selected page is checked, not
        /// whether a modal page is open.
        /// </summary>
        protected override bool CanExecuteInternal(object parameter)
        {
            return AppStates.SelectedPage == ApplicationStates.Page.JobList;
        }

        protected override void ExecuteInternal(object parameter)
        {
            _jobsViewModel.UncheckedJobs();
            AppStates.PushModalPage(ApplicationStates.ModalPage.JobEdition);
        }
    }
}
