/*
 * Guards the opening of the job test creation modal for the job selected in jobsViewModel.
 * ExecuteInternal runs its checks in a fixed order (identifier count, a test awaiting attention, a
 * test acquiring, then synchronization) and shows the dialog for the first one that blocks, so at
 * most one message appears. Only when none blocks does it push the BaseJobTestCreation modal page
 * through appStates. CanExecuteInternal always returns true, so every refusal happens at execution
 * time.
 */
using System;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Opens test creation for the selected job unless it holds 1000 or more test identifiers, or
    /// tests or synchronization are busy.
    /// </summary>
    public class AddTestCommand : ExecutingDelegateCommand
    {
        private readonly ApplicationStates appStates;
        private JobsViewModel jobsViewModel;
        private TestFlowDialogService testFlowDialogService;
        private readonly TestCreationModel testCreationModel;

        public AddTestCommand(ApplicationStates appStates, JobsViewModel jobsViewModel, TestFlowDialogService testFlowDialogService, TestCreationModel testCreationModel)
        {
            this.appStates = appStates;
            this.jobsViewModel = jobsViewModel;
            this.testFlowDialogService = testFlowDialogService;
            this.testCreationModel = testCreationModel;
        }

        /// <summary>
        /// This always returns true, so the command stays enabled even when ExecuteInternal will
        /// refuse.
        /// </summary>
        protected override bool CanExecuteInternal(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The parameter is ignored. jobsViewModel.SelectedJob and its Job are read without a null
        /// check, so a job must be selected before this runs.
        /// </summary>
        protected override void ExecuteInternal(object parameter)
        {
            // Example: 999 identifiers still open the form, while 1000 shows the limit message
            // with 1000 filled in.
            if (jobsViewModel.SelectedJob.Job.TestIdentifiers.Count >= AddIdentifierViewModel.MAX_IDENTIFIER_LIMIT)
            {
                // The dialog info's message is replaced by the formatted resource text, so the
                // limit shown comes from the same constant as the check.
                var dialoginfo = testFlowDialogService.GetDialogInfo(DialogMessage.TestExceedingMaxIdentifierLimit);
                dialoginfo.Message = string.Format(ResourceTestFlowMobile.TEST_EXCEEDING_MAX_IDENTIFIER_LIMIT, AddIdentifierViewModel.MAX_IDENTIFIER_LIMIT);
                testFlowDialogService.ShowDialog(dialoginfo);
            }
            else if (jobsViewModel.SelectedJob.IsAnyTestAttentionRequestInProgress())
            {
                testFlowDialogService.ShowDialog(DialogMessage.UserAttentionRequest);
            }
            else if (jobsViewModel.SelectedJob.IsAnyTestAcquisitionInProgress())
            {
                testFlowDialogService.ShowDialog(DialogMessage.AcquisitionInProgress);
            }
            else
            {

                // The sync check uses the job in testCreationModel, not jobsViewModel. It is
                // skipped offline or when no job is chosen there.
                if (SynchronizationService.Instance.Online && testCreationModel.SelectedJob != null)
                {
                    // Syncing up or down blocks; any other status lets the modal open.
                    var syncStatus = testCreationModel.SelectedJob.SyncStatus;
                    if (syncStatus == SyncStatus.SyncingUp ||
                        syncStatus == SyncStatus.SyncingDown)
                    {
                        testFlowDialogService.ShowDialog(DialogMessage.TestSynchronizationInProgress);
                    }
                    else if (jobsViewModel.SelectedJob.Job.TestIdentifiers.Count < AddIdentifierViewModel.MAX_IDENTIFIER_LIMIT)
                    {
                        appStates.PushModalPage(ApplicationStates.ModalPage.BaseJobTestCreation);
                    }
                }
                else
                {
                    // Offline, or with no job in testCreationModel, the modal opens without
                    // looking at any sync status.
                    appStates.PushModalPage(ApplicationStates.ModalPage.BaseJobTestCreation);
                }

            }
        }
    }
}
