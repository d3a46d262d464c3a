/*
 * Deletes one attachment from a test after the user confirms. The confirmation dialog's message is
 * filled in with the attachment's file name. The deletion runs under a progress display that the
 * using block closes on every exit. It goes through the job manager's test operations for the
 * test's unique id; on success the test item reloads its attachment list and the base class's
 * delete action is invoked. A missing test operations object shows a general attachment error, and
 * a NoEntityFoundException goes to the base handler as an already-deleted attachment.
 */
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Attachments;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowNGMobile.MobileResources;
using System;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class DeleteTestAttachmentCommand : BaseDeleteAttachmentCommand
    {
        /// <summary>
        /// The test whose attachment list is refreshed after a successful deletion.
        /// </summary>
        TestItemViewModel testItemViewModel;

        public DeleteTestAttachmentCommand(TestFlowDialogService dialogServices, JobViewModel job, TestItemViewModel testItemsViewModel, JobsViewModel jobsModel) : base(dialogServices, job, jobsModel)
        {
            this.testItemViewModel = testItemsViewModel;
        }

        protected override void DeleteAttachment(AttachmentFileViewModel attachmentFileViewModel)
        {
            Mvvm.Dialog.IDialogInfo confirmDeleteAttachmentDialog = this.dialogService.GetDialogInfo(DialogMessage.ConfirmTestAttachmentDelete);
            confirmDeleteAttachmentDialog.Message = String.Format(ResourceTestFlowMobile.GENERAL_DELETE_TEST_ATTACHMENT_MSG, attachmentFileViewModel.AttachmentFile.FileName);

            // Any response other than Ok leaves the attachment untouched and shows no progress
            // display.
            if (this.dialogService.ShowDialogAndWait(confirmDeleteAttachmentDialog).Response == Mvvm.Dialog.DialogResponse.Ok)
            {
                using (dialogService.DisplayProgress(ResourceTestFlowMobile.TEST_ATTACHMENT_DELETING_INPROGRESS))
                {
                    try
                    {
                        Guid testOperationObjectId = testItemViewModel.Test.ObjectUniqueIdentifier;
                        if (this.jobViewModel.JobManager.GetTestOperationsFor(testOperationObjectId) != null)
                        {
                            if (jobViewModel.JobManager.GetTestOperationsFor(testOperationObjectId).DeleteTestAttachment(attachmentFileViewModel.AttachmentFile.ObjectUniqueIdentifier))
                            {
                                testItemViewModel.RefreshAttachments();
                                this.InvokeDeleteAttachmentAction();
                            }
                        }
                        else
                        {
                            this.dialogService.ShowDialog(DialogMessage.AttachmentGeneralError);
                        }
                    }
                    catch (NoEntityFoundException)
                    {
                        this.HandleNoEntityFoundException(DialogMessage.AttachmentAlreadyDeleted);
                    }
                }
            }
        }
    }
}
