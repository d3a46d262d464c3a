/*
 * Deletes one test identifier of the selected job after the user confirms. The availability check
 * does more than test. When an attention request, an acquisition or (while online) a sync is
 * running, it shows a dialog and clears the line's selection. While online it also holds the
 * command back for three seconds after each successful delete. Execution runs off the UI thread
 * and refuses during a result file download. Otherwise it asks for confirmation, deletes under a
 * progress display and records the time used by that throttle.
 */
using System;
using Ralsanex.Mvvm.Dialog;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Ralsanex.Mvvm;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class DeleteIdentifierCommand: ExecutingDelegateCommand 
    {
        private readonly TestFlowDialogService _dialogService;
        private readonly ApplicationStates _appStates;
        private readonly JobsViewModel _jobsViewModel;
        /// <summary>
        /// UTC time of the last successful delete; it starts at MinValue, so the throttle in
        /// CanDeleteTest never blocks the first delete.
        /// </summary>
        private DateTime _lastTimeStamp = DateTime.MinValue;
              
        public DeleteIdentifierCommand(TestFlowDialogService dialogService, ApplicationStates appStates, JobsViewModel jobsViewModel)
            : base(true)
        {
            _dialogService = dialogService;
            _appStates = appStates;
            _jobsViewModel = jobsViewModel;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            var testLine = parameter as TestLineViewModel;
            if (testLine == null)
                return false;

            if (_jobsViewModel.SelectedJob == null)
                return false;
            
            // The helper returns true only when nothing is in progress; when it returns false, it
            // has already shown its dialog.
            if (!IsAnyTestAttentionOrExecutionInProgress())
            {
                testLine.Selected = false;
                return false;
            }
            
            if (!CanDeleteTest())
            {
                testLine.Selected = false;
                return false;
            }
            return true;
        }

        private bool IsAnyTestAttentionOrExecutionInProgress()
        {
            if (_jobsViewModel.SelectedJob.IsAnyTestAttentionRequestInProgress())
            {
                _dialogService.ShowDialog(DialogMessage.UserAttentionRequest);
                return false;
            }

            if (_jobsViewModel.SelectedJob.IsAnyTestAcquisitionInProgress())
            {
                _dialogService.ShowDialog(DialogMessage.AcquisitionInProgress);
                return false;
            }

            return true;
        }

        private bool CanDeleteTest()
        {
            // Offline, neither the sync check nor the three-second throttle applies.
            if (SynchronizationService.Instance.Online)
            {
                var syncStatus = _jobsViewModel.SelectedJob.SyncStatus;
                if (syncStatus == SyncStatus.SyncingUp || syncStatus == SyncStatus.SyncingDown)
                {
                    _dialogService.ShowDialog(DialogMessage.TestSynchronizationInProgress);
                    return false;
                }

                // Example: a delete that finished at t makes this false at t+2 s and true again at
                // t+4 s.
                return DateTime.UtcNow - _lastTimeStamp > TimeSpan.FromSeconds(3);
            }

            return true;
        }

        protected override void ExecuteInternal(object parameter)
        {
            var testLine = parameter as TestLineViewModel;
            if (testLine == null)
                return;

            try
            {
                if (_appStates.ResultFileDownloadInProgress)
                {
                    var dialogInfo = _dialogService.GetDialogInfo(DialogMessage.CannotDeleteTestDowloadInProgress);
                    dialogInfo.Message = string.Format(ResourceTestFlowMobile.GENERAL_MESSAGE_DELETE_TEST_IDENTIFIER_DOWNLOAD_RESULT_INPROCESS, testLine.AggregatedIdentifier);
                    _dialogService.ShowDialog(dialogInfo);
                    return;
                }

                var dialogNotification = _dialogService.GetDialogInfo(DialogMessage.DeleteIdentifier);
                dialogNotification.Message = string.Format(ResourceTestFlowMobile.GENERAL_MESSAGE_DELETE_TEST_IDENTIFIER,
                        testLine.AggregatedIdentifier);
                // This blocks until the user answers, on the worker thread chosen in the base
                // constructor. Anything other than Ok ends the command, and the finally still
                // unselects the line.
                var result = _dialogService.ShowDialogAndWait(dialogNotification);
                if (result.Response != DialogResponse.Ok)
                    return;

                // Read after the dialog returns, so a job unloaded while the user was answering
                // ends the command without deleting.
                var selectedJob = _jobsViewModel.SelectedJob;
                if (selectedJob == null)
                    return;

                using (_dialogService.DisplayProgress(ResourceTestFlowMobile.DELETE_IDENTIFIER_INPROGRESS))
                {
                    selectedJob.DeleteIdentifier(testLine.Identifier.ObjectUniqueIdentifier);

                    // Set only once DeleteIdentifier returns without throwing, so a failed delete
                    // does not start the three-second wait.
                    _lastTimeStamp = DateTime.UtcNow;
                }
            }
            finally
            {
                testLine.Selected = false; //unselect the identifier as it no longer exist
            }
        }
    }
}
