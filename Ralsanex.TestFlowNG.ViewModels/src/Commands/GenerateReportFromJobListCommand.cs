/*
 * Generates a report for a job picked in the job list. It overrides the public Execute directly,
 * so ExecuteInternal is not involved here. The job from the parameter becomes the selected job
 * before the sync check, so it stays selected even when the sync dialog stops the command.
 * GenerateReportCommand is then run with null.
 */
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using System;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class GenerateReportFromJobListCommand : EditJobCommand
    {
        readonly CommandFactory commandFactory;
        public GenerateReportFromJobListCommand(TestFlowDialogService testDialogService,CommandFactory cmdFactory,ApplicationStates appsState
            ,JobsViewModel jobs):base(appsState,jobs,testDialogService)
        {
            this.commandFactory = cmdFactory;
        }

        public override void Execute(object parameter)
        {
            try
            {
                JobViewModel jobViewModel = LoadJob(parameter);
                if (jobViewModel == null)
                    return;
                JobsViewModel.SetSelectedJob(jobViewModel.JobGuid);
                if (SynchronizationService.Instance.Online)
                {
                    if (jobViewModel.SyncStatus == SyncStatus.SyncingUp || jobViewModel.SyncStatus == SyncStatus.SyncingDown)
                    {
                        DialogService.ShowDialog(DialogMessage.SynchronizationInProgress);
                        return;
                    }
                }
                commandFactory.Get<GenerateReportCommand>().Execute(null);
            }
            catch (Exception)
            {
                DialogService.ShowDialog(DialogMessage.DeletedJobInUse);
            }
        }
    }
}
