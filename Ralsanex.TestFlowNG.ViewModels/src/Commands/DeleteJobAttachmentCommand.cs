/*
 * Deletes one job attachment after the user confirms a message naming the file. The deletion runs
 * behind a progress indicator. When the job operations report success, the job's attachment list
 * is refreshed and the base class's delete action is invoked. An attachment already gone is
 * reported as AttachmentAlreadyDeleted.
 */
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Attachments;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class DeleteJobAttachmentCommand : BaseDeleteAttachmentCommand
    {
        public DeleteJobAttachmentCommand(TestFlowDialogService dialogServices, JobViewModel job, JobsViewModel jobsModel)
            : base(dialogServices, job, jobsModel)
        {
        }

        protected override void DeleteAttachment(AttachmentFileViewModel attachmentFileViewModel)
        {
            var dialogInfo = dialogService.GetDialogInfo(DialogMessage.ConfirmJobAttachmentDelete);
            dialogInfo.Message = string.Format(ResourceTestFlowMobile.GENERAL_DELETE_JOB_ATTACHMENT_MSG, attachmentFileViewModel.AttachmentFile.FileName);

            if (dialogService.ShowDialogAndWait(dialogInfo).IsYesResponse())
            {
                using (dialogService.DisplayProgress(ResourceTestFlowMobile.JOB_ATTACHMENT_DELETING_INPROGRESS))
                {
                    // A job no longer selected is treated as already deleted; returning here still
                    // disposes the progress indicator through the using block.
                    if (jobsViewModel.SelectedJob == null)
                    {
                        dialogService.ShowDialog(DialogMessage.AttachmentAlreadyDeleted);
                        return;
                    }
                    try
                    {
                        // A false result leaves the list unrefreshed and shows no message.
                        if (jobManager.JobOperations.DeleteAttachments(attachmentFileViewModel.AttachmentFile.ObjectUniqueIdentifier))
                        {
                            jobViewModel.RefreshAttachment();
                            InvokeDeleteAttachmentAction();
                        }
                    }
                    catch (NoEntityFoundException)
                    {
                        // The base class handles this case with the AttachmentAlreadyDeleted
                        // message.
                        HandleNoEntityFoundException(DialogMessage.AttachmentAlreadyDeleted);
                    }
                }
            }
        }
    }
}
