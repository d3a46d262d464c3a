/*
 * Opens the job given as parameter: it selects the job, loads it behind a loading progress
 * display, then pushes the identifier summary page. Commands on that page, such as opening a test,
 * use the selected job, so the push comes last.
 */
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Opens the test list of the job given as parameter, from the job list.
    /// </summary>
    public class OpenJobsCommand : ExecutingDelegateCommand
    {
        private readonly ApplicationStates _appStates;
        private readonly JobsViewModel _jobsViewModel;
        private readonly TestFlowDialogService _dialogService;

        public OpenJobsCommand(ApplicationStates appStates, JobsViewModel jobsViewModel, TestFlowDialogService dialogService) : base(true)
        {
            _appStates = appStates;
            _jobsViewModel = jobsViewModel;
            _dialogService = dialogService;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            var jobViewModel = parameter as JobViewModel;
            // Only a JobViewModel whose CanOpenJob is true enables the command; null or any other
            // parameter disables it.
            return jobViewModel != null && jobViewModel.CanOpenJob;
        }

        protected override void ExecuteInternal(object parameter)
        {
            var jobViewModel = (JobViewModel)parameter;
            using (var progress = _dialogService.DisplayProgress(ResourceTestFlowMobile.GENERAL_LOADING))
            {
                // LoadSelectedJob takes no argument, so it loads whichever job this call has just
                // selected.
                _jobsViewModel.SetSelectedJob(jobViewModel.JobGuid);
                _jobsViewModel.LoadSelectedJob();
                // Waits for the progress display to close before the using block ends and the page
                // is pushed.
                progress.DisposeAndWait();
            }
            _appStates.PushPage(ApplicationStates.Page.IdentifierSummary);
        }
    }
}
