/*
 * Opens the attachments view from the test list after checking the selected job for pending
 * operator prompts, running acquisitions and, when online, an active upward or downward sync, then
 * hands off to the attachment command taken from the factory. The command stays enabled, and each
 * refusal is reported by a dialog instead.
 */
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Opens attachments for the already selected job from the test list. Each check that fails
    /// shows only its own dialog.
    /// </summary>
    public class ViewJobAttachmentFromTestListCommand: ExecutingDelegateCommand
    {
        private readonly CommandFactory commandFactory;
        private readonly JobsViewModel jobsViewModel;
        private readonly TestFlowDialogService dialogService;
        public ViewJobAttachmentFromTestListCommand(CommandFactory commandFactory, JobsViewModel jobsViewModel, TestFlowDialogService dialogService) : base(true)
        {
            this.commandFactory = commandFactory;
            this.jobsViewModel = jobsViewModel;
            this.dialogService = dialogService;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return true;
        }

        protected override void ExecuteInternal(object parameter)
        {
            // Requires a selected job; no null check is made.
            var job = jobsViewModel.SelectedJob;
            // The checks run in a fixed order, so a job with both a pending prompt and an
            // acquisition shows only the prompt dialog.
            if (job.IsAnyTestAttentionRequestInProgress())
            {
                dialogService.ShowDialog(DialogMessage.UserAttentionRequest);
                return;
            }

            if (job.IsAnyTestAcquisitionInProgress())
            {
                dialogService.ShowDialog(DialogMessage.AcquisitionInProgress);
                return;
            }

            // Offline, sync status is not consulted at all.
            if (SynchronizationService.Instance.Online)
            {
                var syncStatus = jobsViewModel.SelectedJob.SyncStatus;
                if (syncStatus == SyncStatus.SyncingUp || syncStatus == SyncStatus.SyncingDown)
                {
                    dialogService.ShowDialog(DialogMessage.TestSynchronizationInProgress);
                    return;
                }
            }
            // Passes null, so the attachment command must find the job through its own state.
            commandFactory.Get<ViewJobAttachmentCommand>().Execute(null);
        }
    }
}
