/*
 * Starts a job deletion from the job list. It resolves the job from the command parameter and
 * stops with a dialog if an online sync is running. Otherwise it hands the job to the shared
 * delete command taken from the factory.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
  using Ralsanex.TestFlowNG.ViewModels.Dialog;
  using Ralsanex.TestFlowNG.ViewModels.Jobs;
  using Ralsanex.TestFlow.Utility.Logging;
  using Ralsanex.TestFlow.Utility.Network;
  public class DeleteJobCommandFromJobList : EditJobCommand
  {
    private readonly CommandFactory commandFactory;

    public DeleteJobCommandFromJobList(
      ApplicationStates applicationStates,
      JobsViewModel jobsViewModel,
      TestFlowDialogService dialogService,
      CommandFactory commandFactory)
      : base(applicationStates, jobsViewModel, dialogService, null, null, false)
    {
      this.commandFactory = commandFactory;
    }

    /// <summary>
    /// Refuses to delete while this job is uploading or downloading; offline, the sync state is not
    /// checked and deletion goes ahead.
    /// </summary>
    protected override void ExecuteInternal(object parameter)
    {
      var job = GetSelectedJob(parameter);

      // When no job is resolved, the command ends quietly, with no dialog.
      if (job == null)
      {
        return;
      }

      if (SynchronizationService.Instance.Online)
      {
        switch (job.SyncStatus)
        {
          case TestFlowNGMobile.BusinessLogic.SyncStatus.SyncingUp:
          case TestFlowNGMobile.BusinessLogic.SyncStatus.SyncingDown:
              this.DialogService.ShowDialog(DialogMessage.SynchronizationInProgress);
             return;
        }
      }

      // The job goes in as the argument, unlike the duplicate command, which runs on the
      // selection.
      this.commandFactory.Get<DeleteJobCommand>().Execute(job);
    }
  }
}
