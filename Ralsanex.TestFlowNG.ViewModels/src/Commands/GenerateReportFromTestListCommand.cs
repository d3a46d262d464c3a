/*
 * Generates a report for the currently selected job from the test list. It is always executable
 * and ignores its parameter. Before handing off to GenerateReportCommand with null, it stops with
 * a dialog if any test awaits user attention, if a test acquisition is running, or if the device
 * is online and the job is syncing up or down. The checks run in that order, so only the first
 * matching dialog appears.
 */
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class GenerateReportFromTestListCommand : ExecutingDelegateCommand
    {
        readonly CommandFactory commandFactory;
        readonly JobsViewModel jobsViewModel;
        readonly TestFlowDialogService dialogService;

        public GenerateReportFromTestListCommand(CommandFactory commandFactory, JobsViewModel jobsViewModel, TestFlowDialogService dialogService)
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
            // SelectedJob must be set, since it is read up to four times with no null check.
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
            // When offline, the sync status is not consulted at all.
            if (SynchronizationService.Instance.Online)
            {
                if (jobsViewModel.SelectedJob.SyncStatus == SyncStatus.SyncingUp || jobsViewModel.SelectedJob.SyncStatus == SyncStatus.SyncingDown)
                {
                    dialogService.ShowDialog(DialogMessage.TestSynchronizationInProgress);
                    return;
                }
            }
            commandFactory.Get<GenerateReportCommand>().Execute(null);
        }
    }
}
