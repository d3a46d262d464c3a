/*
 * Opens the comments page for one test item. If the selected job has a test awaiting user
 * attention or an acquisition in progress, it shows a blocking dialog instead. It runs on the
 * calling thread and logs, rather than propagates, any exception raised along the way.
 */
using System;
using Ralsanex.Mvvm;
using Ralsanex.Mvvm.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Comments;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class EditTestCommentCommand : ExecutingDelegateCommand
    {
        private readonly TestFlowDialogService _dialogService;
        private readonly ApplicationStates _appStates;
        private readonly TestCommentsViewModel _testCommentsViewModel;
        private readonly JobsViewModel _jobsViewModel;

        public EditTestCommentCommand(TestFlowDialogService dialogService, ApplicationStates appStates, TestCommentsViewModel testCommentsViewModel, JobsViewModel jobsViewModel)
        {
            _dialogService = dialogService;
            _appStates = appStates;
            _testCommentsViewModel = testCommentsViewModel;
            _jobsViewModel = jobsViewModel;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return true;
        }

        protected override void ExecuteInternal(object parameter)
        {
            var testItem = parameter as TestItemViewModel;
            try
            {
                // Resolves to the private Execute(TestItemViewModel) overload, not back to the
                // public Execute(object), because testItem has the more specific type.
                Execute(testItem);
            }
            catch (Exception ex)
            {
                // Covers failures such as a null selected job, or a null test item reaching the
                // message format.
                Log.LogError(this, ex);
            }
        }

        private void Execute(TestItemViewModel testItem)
        {
            var jobViewModel = _jobsViewModel.SelectedJob;
            // Attention requests are checked before acquisitions; only the first matching dialog
            // is shown.
            if (jobViewModel.IsAnyTestAttentionRequestInProgress())
            {
                _dialogService.ShowDialogAndWait(DialogMessage.UserAttentionRequest);
                return;
            }

            if (jobViewModel.IsAnyTestAcquisitionInProgress())
            {
                var dialogInfo = _dialogService.GetDialogInfo(DialogMessage.AcquisitionInProgress);
                dialogInfo.Message = string.Format(ResourceTestFlowMobile.ERROR_MESSAGE_TEST_INPROGRESS, testItem.TestName);
                _dialogService.ShowDialogAndWait(dialogInfo);
                return;
            }

            // The item is handed to the shared comments view model before the page is pushed.
            _testCommentsViewModel.SetCurrentItem(testItem);
            _appStates.PushModalPage(ApplicationStates.ModalPage.TestComments);

        }
    }
}
