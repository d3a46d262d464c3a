/*
 * Opens a tapped test from the job's identifier summary page. It first asks the selected job
 * whether a new test may start, and a message other than None is shown and ends the command. A
 * generic task test goes to the assign-verdict popup instead of a test extension, and only when
 * that view model activates.
 */
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Tests;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Opens the test given as parameter in its test extension, unless another test of the job is
    /// still running or asks for attention; a generic task gets the verdict picker instead.
    /// </summary>
    public class OpenInJobTestExtensionCommand : ExecutingDelegateCommand
    {
        private readonly ApplicationStates _appStates;
        private readonly JobsViewModel _jobsViewModel;
        private readonly TestFlowDialogService _dialogService;
        private readonly AssignVerdictViewModel _assignVerdictViewModel;

        public OpenInJobTestExtensionCommand(ApplicationStates appStates, JobsViewModel jobsViewModel, TestFlowDialogService dialogService, AssignVerdictViewModel assignVerdictViewModel) : base(true)
        {
            _appStates = appStates;
            _jobsViewModel = jobsViewModel;
            _dialogService = dialogService;
            _assignVerdictViewModel = assignVerdictViewModel;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            // Runs only for a TestItemViewModel parameter while the identifier summary page is
            // selected.
            return parameter is TestItemViewModel && _appStates.SelectedPage == ApplicationStates.Page.IdentifierSummary;
        }

        protected override void ExecuteInternal(object parameter)
        {
            var test = (TestItemViewModel)parameter;
            // Needs a job selected in JobsViewModel. The result is None when the test may start,
            // or otherwise the message to show.
            var canExecute = _jobsViewModel.SelectedJob.CanQuitOrExecuteNewTest(test);
            if (canExecute != DialogMessage.None)
            {
                // The dialog is shown and waited on, and the command then returns without opening
                // anything.
                _dialogService.ShowDialogAndWait(canExecute);
                return;
            }

            if (test.IsGenericTestCategory())
            {
                // The popup page is switched only when Activate returns true; otherwise nothing
                // opens.
                if (_assignVerdictViewModel.Activate(_jobsViewModel.SelectedJob.JobManager, test))
                {
                    _appStates.CurrentPopupPage = ApplicationStates.PopupPage.AssignVerdict;
                }
                return;
            }

            _appStates.PushInJobExtension(test);
        }
    }
}
