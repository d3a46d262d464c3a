/*
 * Edits a job's comment when started from the job list. It resolves the job from the command
 * parameter and refuses while that job is syncing up or down with the device online. Otherwise it
 * hands off to the shared EditJobCommentCommand.
 */
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class EditJobCommentFromJobListCommand : EditJobCommand
    {
        private readonly CommandFactory commandFactory;

        public EditJobCommentFromJobListCommand(ApplicationStates applicationStates, JobsViewModel jobsViewModel, TestFlowDialogService dialogService,CommandFactory commandFactory) : 
            base(applicationStates, jobsViewModel, dialogService, null, null, true)
        {
            this.commandFactory = commandFactory;
        }

        protected override void ExecuteInternal(object parameter)
        {
            JobViewModel jobViewModel = LoadJob(parameter);
            // A null job from LoadJob ends the command without any dialog.
            if (jobViewModel == null)
                return;
            if (SynchronizationService.Instance.Online)
            {
                if (jobViewModel.SyncStatus == SyncStatus.SyncingUp || jobViewModel.SyncStatus == SyncStatus.SyncingDown)
                {
                    DialogService.ShowDialog(DialogMessage.SynchronizationInProgress);
                    return;
                }
            }
            // The parameter is not forwarded; null is passed instead.
            commandFactory.Get<EditJobCommentCommand>().Execute(null);
        }
    }
}
