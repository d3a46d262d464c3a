/*
 * Completes a job picked from the job list. The job is loaded from the parameter through
 * EditJobCommand and made the selected job. It is then checked for a running sync and handed to
 * CompleteJobCommand, which acts on the selected job.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class CompleteJobFromJobListCommand : EditJobCommand
    {
        private readonly CommandFactory commandFactory;

        public CompleteJobFromJobListCommand(TestFlowDialogService testDialogService, JobsViewModel jobsViewModel, ApplicationStates state, IUserAuthentication userAuthentication, CommandFactory cmdFactory) :
            base(state, jobsViewModel, testDialogService, loadJob:true)
        {
            commandFactory = cmdFactory;
        }

        protected override void ExecuteInternal(object parameter) 
        {
            var jobId = LoadJob(parameter);

            // No job could be loaded from the parameter, so nothing is selected or completed.
            if (jobId == null)
            {
                return;
            }

            JobsViewModel.SetSelectedJob(jobId.JobGuid);

            // Sync status is only checked while online; offline, completion proceeds whatever the
            // status. A job syncing up or down shows a dialog instead.
            if (SynchronizationService.Instance.Online) 
            {
                var syncStatus = jobId.SyncStatus;
                if (syncStatus == SyncStatus.SyncingUp ||
                    syncStatus == SyncStatus.SyncingDown)
                {
                    DialogService.ShowDialog(DialogMessage.SynchronizationInProgress);
                    return;
                }
            }

            commandFactory.Get<CompleteJobCommand>().Execute(null);

            return;
        }
    }
}
