/*
 * From the job list, loads the single checked job and passes it to ValidateJobAssignmentCommand.
 * This happens only if the job still has a free operator slot and, when online, is not syncing.
 * Runs off the UI thread.
 */
using System;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class ValidateJobAssignmentFromJobListCommand : EditJobCommand
    {
        private readonly CommandFactory commandFactory;
        private Action<bool> _onAssigned;
        public ValidateJobAssignmentFromJobListCommand(TestFlowDialogService dialogService, ApplicationStates applicationStates, JobsViewModel jobsViewModel, CommandFactory commandFactory)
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

            return CanAssignToSelf(job.Model);
        }

        protected override void ExecuteInternal(object parameter)
        {
            var job = LoadJob(parameter);
            if (job == null)
                return;
            // The job is already selected and loaded at this point, so a sync refusal leaves it
            // loaded.
            if (SynchronizationService.Instance.Online)
            {
                var syncStatus = job.SyncStatus;
                if (syncStatus == SyncStatus.SyncingUp || syncStatus == SyncStatus.SyncingDown)
                {
                    DialogService.ShowDialog(DialogMessage.SynchronizationInProgress);
                    return;
                }
            }
            // Passes the loaded job itself as parameter, unlike the attachment variant, which
            // passes null.
            commandFactory.Get<ValidateJobAssignmentCommand>().Execute(job);
        }

        /// <summary>
        /// True when at least one operator field is null or empty; e.g. OperatorA set and OperatorB
        /// empty gives true, both set gives false.
        /// </summary>
        private bool CanAssignToSelf(JobModel jobModel)
        {
            return string.IsNullOrEmpty(jobModel.OperatorA) || string.IsNullOrEmpty(jobModel.OperatorB);
        }
    }
}
