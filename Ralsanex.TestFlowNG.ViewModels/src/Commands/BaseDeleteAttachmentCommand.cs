namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
  using System;
  using Ralsanex.TestFlow.JobManager.Definitions;
  using Ralsanex.TestFlow.Utility.Network;
  using Ralsanex.TestFlowNG.ViewModels.Attachments;
  using Ralsanex.TestFlowNG.ViewModels.Dialog;
  using Ralsanex.TestFlowNG.ViewModels.Jobs;
  using Ralsanex.TestFlowNGMobile.BusinessLogic;

  /// <summary>
  /// Shared checks for attachment deletion; subclasses do the deletion and call back to refresh the
  /// view.
  /// </summary>
  public abstract class BaseDeleteAttachmentCommand : ExecutingDelegateCommand
  {
    private AttachmentFileViewModel attachmentFileViewModel;
    protected readonly TestFlowDialogService dialogService;
    protected readonly JobViewModel jobViewModel;
    protected readonly JobsViewModel jobsViewModel;
    protected readonly IJobManager jobManager;
    protected abstract void DeleteAttachment(AttachmentFileViewModel attachmentFileViewModel);
    protected DateTime lastTimeStamp = DateTime.MinValue;

    protected BaseDeleteAttachmentCommand(
     TestFlowDialogService dialogServices,
     JobViewModel job,
     JobsViewModel jobsModel)
     : base(true)
    {
      this.dialogService = dialogServices;
      this.jobViewModel = job;
      this.jobsViewModel = jobsModel;

      // Loads the job during construction so jobManager refers to this job's manager.
      JobHandler.Self().LoadJob(this.jobViewModel.JobGuid);
      this.jobManager = JobHandler.Self().CurrentJobManager;
    }

    /// <summary>
    /// Stores the parameter here as well, so InvokeDeleteAttachmentAction can use the attachment
    /// last checked.
    /// </summary>
    protected override bool CanExecuteInternal(object parameter)
    {
      this.attachmentFileViewModel = parameter as AttachmentFileViewModel;
      if (this.attachmentFileViewModel == null)
      {
        return false;
      }

      if (!CanDeleteAttachment())
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// With no selected job, deletion is allowed even offline; with a selected job, it needs the
    /// device online and no transfer running.
    /// </summary>
    protected bool CanDeleteAttachment()
    {
      if (this.jobsViewModel.SelectedJob == null)
      {
        return true;
      }

      if (SynchronizationService.Instance.Online)
      {
        switch (this.jobsViewModel.SelectedJob.SyncStatus)
        {
          case SyncStatus.SyncingUp:
          case SyncStatus.SyncingDown:
              this.dialogService.ShowDialog(DialogMessage.SynchronizationInProgress);
            return false;
        }

        // If the pop-up is being displayed and a synchro occurs, we have to disable the delete button.
        // Because attachmentDeleted will be synchronized and the delete button can still be visible.
        // Therefore we need to delay the delete button of 3 seconds.
        return (DateTime.UtcNow - lastTimeStamp).TotalSeconds > 3;
      }

      // Offline deletion of a selected job's attachment is refused with a dialog.
      this.dialogService.ShowDialog(DialogMessage.CannotDeleteAttachment);
      return false;
    }

    protected override void ExecuteInternal(object parameter)
    {
      this.attachmentFileViewModel = parameter as AttachmentFileViewModel;
      DeleteAttachment(this.attachmentFileViewModel);
    }

    protected void InvokeDeleteAttachmentAction()
    {
      // Even if the user cancels the deletion at this stage the view needs to be refreshed if an attachment has been deleted by a synchronization
      if (this.attachmentFileViewModel != null && this.attachmentFileViewModel.OnAttachmentDelete != null)
      {
        this.attachmentFileViewModel.OnAttachmentDelete();
        // Sets the timestamp that keeps deletion disabled for the next three seconds.
        this.lastTimeStamp = DateTime.UtcNow;
      }
    }

    protected void HandleNoEntityFoundException(
      DialogMessage attachmentAlreadyDeleted)
    {
      this.dialogService.ShowDialog(DialogMessage.AttachmentAlreadyDeleted);
    }
  }
}
