/*
 * From the job list, selects and loads the single checked job, then opens its attachments page
 * unless the job is syncing while online. Runs off the UI thread.
 */
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class ViewJobAttachmentFromJobListCommand : EditJobCommand
    {
        private readonly CommandFactory commandFactory;
        public ViewJobAttachmentFromJobListCommand(ApplicationStates applicationStates, JobsViewModel jobsViewModel, TestFlowDialogService dialogService, CommandFactory commandFactory)
            : base(applicationStates, jobsViewModel, dialogService, null, null, true)
        {
            this.commandFactory = commandFactory;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            if (!base.CanExecuteInternal(parameter))
                return false;

            var job = GetSelectedJob(parameter);
            if (job == null)
                return false;

            // CanViewAttachment accepts every model, so the effective rule is one checked job that
            // GetSelectedJob can return.
            return CanViewAttachment(job.Model);
        }

        protected override void ExecuteInternal(object parameter)
        {
            // Loading happens before the sync check, so a syncing job is still selected and loaded
            // when the dialog appears.
            var job = LoadJob(parameter);
            if (job == null)
                return;

            // Offline, the sync status is not consulted.
            if (SynchronizationService.Instance.Online)
            {
                var syncStatus = job.SyncStatus;
                if (syncStatus == SyncStatus.SyncingUp || syncStatus == SyncStatus.SyncingDown)
                {
                    DialogService.ShowDialog(DialogMessage.SynchronizationInProgress);
                    return;
                }
            }
            // ViewJobAttachmentCommand ignores its parameter, so null is enough here.
            commandFactory.Get<ViewJobAttachmentCommand>().Execute(null);//job instantiated
        }

        private bool CanViewAttachment(JobModel jobModel)
        {
            return true;
        }
    }
}
