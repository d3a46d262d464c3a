/*
 * Closing commands for the job and test attachment modal pages. Each one pushes the attachment
 * view model's changes with UpdateAttachment before the base class closes its page. The two
 * concrete subclasses differ only in which modal page they pass to the base.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
  using Ralsanex.TestFlowNG.ViewModels.Attachments;

  public abstract class CloseAttachmentCommand : CloseModalPageCommand
  {
    private BaseAttachmentsViewModel _attachmentsViewModel;
    
    protected CloseAttachmentCommand(
      ApplicationStates appStates,
      ApplicationStates.ModalPage modalPage)
      : base(appStates, modalPage)
    {
    }

    /// <summary>
    /// Must be called before the command runs, because ExecuteInternal uses the stored view model
    /// without a null check.
    /// </summary>
    public void Initialize(BaseAttachmentsViewModel attachmentsViewModel)
    {
      _attachmentsViewModel = attachmentsViewModel;
    }

    protected override void ExecuteInternal(object parameter)
    {
      _attachmentsViewModel.UpdateAttachment();
      base.ExecuteInternal(parameter);
    }
  }

  public class CloseJobAttachmentsCommand : CloseAttachmentCommand
  {
    public CloseJobAttachmentsCommand(ApplicationStates appStates)
      : base(appStates, ApplicationStates.ModalPage.JobAttachments)
    {
    }
  }

  public class CloseTestAttachmentsCommand : CloseAttachmentCommand
  {
    public CloseTestAttachmentsCommand(ApplicationStates appStates)
      : base(appStates, ApplicationStates.ModalPage.TestAttachments)
    {
    }
  }
}
