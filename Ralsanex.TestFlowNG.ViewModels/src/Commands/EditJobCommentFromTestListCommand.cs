/*
 * Edits the selected job's comment when started from the test list. Unlike the job-list variant,
 * it always reports executable, ignores its parameter and reads the job from
 * JobsViewModel.SelectedJob. Three guards run in order, and each shows its own dialog and stops: a
 * test awaiting user attention, a test acquisition in progress, and, only while online, the job
 * syncing up or down.
 */
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class EditJobCommentFromTestListCommand : ExecutingDelegateCommand
    {
        private readonly CommandFactory commandFactory;
        private readonly JobsViewModel jobsViewModel;
        private readonly TestFlowDialogService dialogService;

        public EditJobCommentFromTestListCommand(CommandFactory commandFactory, JobsViewModel jobsViewModel, TestFlowDialogService dialogService)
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
            // SelectedJob is read without a null check, so a job must already be selected before
            // this runs.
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
            if (SynchronizationService.Instance.Online)
            {
                if (jobsViewModel.SelectedJob.SyncStatus == SyncStatus.SyncingUp || jobsViewModel.SelectedJob.SyncStatus == SyncStatus.SyncingDown)
                {
                    dialogService.ShowDialog(DialogMessage.TestSynchronizationInProgress);
                    return;
                }
            }
            // Every guard passed, and the shared comment command receives null, not the parameter.
            commandFactory.Get<EditJobCommentCommand>().Execute(null);
        }
    }
}
