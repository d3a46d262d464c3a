/*
 * Starts job duplication from the job list. It loads the job for the given item, makes it the
 * selected job, and hands over to DuplicateJobCommand unless that job is syncing while the device
 * is online.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
  using Ralsanex.TestFlowNG.ViewModels.Dialog;
  using Ralsanex.TestFlowNG.ViewModels.Jobs;
  using Ralsanex.TestFlow.Utility.Logging;
  using Ralsanex.TestFlow.Utility.Network;

  public class DuplicateJobCommandFromJobList : EditJobCommand
  {
    private readonly CommandFactory commandFactory;

    public DuplicateJobCommandFromJobList(
      ApplicationStates applicationStates,
      JobsViewModel jobsViewModel,
      TestFlowDialogService dialogService,
      CommandFactory commandFactory)
      : base(applicationStates, jobsViewModel, dialogService, null, null, true)
    {
      this.commandFactory = commandFactory;
    }

    protected override void ExecuteInternal(object parameter)
    {
      var job = LoadJob(parameter);

      if (job == null)
      {
        return;
      }

      // The selection is set before the sync check, so it changes even when duplication is then
      // refused.
      this.JobsViewModel.SetSelectedJob(job.JobGuid);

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

      // Called with a null parameter, so the selection set above is the only job information
      // passed on.
      this.commandFactory.Get<DuplicateJobCommand>().Execute(null);
    }

    
  }
}
