/*
 * Completes the selected job from its test list after three guards, checked in order so only the
 * first failing one shows its dialog: a pending user attention request, a running acquisition,
 * and, when online, a sync up or down. When none applies, CompleteJobCommand from the factory does
 * the completion, including its operator check and confirmation.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class CompleteJobFromTestListCommand : ExecutingDelegateCommand
    {
        private readonly CommandFactory commandFactory;
        private readonly TestFlowDialogService dialogService;
        private readonly JobsViewModel jobsViewModel;

        public CompleteJobFromTestListCommand(CommandFactory commandFactory, TestFlowDialogService dialogService, JobsViewModel jobsViewModel)
            : base(true)
        {
            this.commandFactory = commandFactory;
            this.dialogService = dialogService;
            this.jobsViewModel = jobsViewModel;

        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return true;
        }

        protected override void ExecuteInternal(object parameter)
        {

            // Example: a job with both an attention request and an acquisition in progress gets
            // only the UserAttentionRequest dialog.
            if (jobsViewModel.SelectedJob.IsAnyTestAttentionRequestInProgress())
            {
                dialogService.ShowDialog(DialogMessage.UserAttentionRequest);
                return;
            }

            if (jobsViewModel.SelectedJob.IsAnyTestAcquisitionInProgress())
            {
                dialogService.ShowDialog(DialogMessage.AcquisitionInProgress);
                return;
            }

            // Offline, the sync status is not consulted.
            if (SynchronizationService.Instance.Online)
            {
                var syncStatus = jobsViewModel.SelectedJob.SyncStatus;
                if (syncStatus == SyncStatus.SyncingUp ||
                    syncStatus == SyncStatus.SyncingDown)
                {
                    dialogService.ShowDialog(DialogMessage.TestSynchronizationInProgress);
                    return;
                }
             }

            // The null parameter is enough because CompleteJobCommand reads the job from its
            // JobsViewModel.
            commandFactory.Get<CompleteJobCommand>().Execute(null);

        }
    }
}
