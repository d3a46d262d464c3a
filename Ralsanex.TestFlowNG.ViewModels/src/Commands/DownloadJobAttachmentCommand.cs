/*
 * Downloads and opens a job-level attachment through the base download command. The cache path is
 * built from the file name, the job's local persistency path and the job's guid. DownloadOperation
 * starts the job download only when the attachment is still listed on the job.
 */
using System;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Helper;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class DownloadJobAttachmentCommand : BaseDownloadAttachmentCommand
    {
        private readonly IAttachmentFile attachment;

        public DownloadJobAttachmentCommand(TestFlowDialogService dialogService, JobViewModel jobViewModel, IAttachmentFile attachment, IFileService fileService)
            : base(dialogService, jobViewModel, fileService)
        {
            this.attachment = attachment;
            JobHandler.Self().LoadJob(jobViewModel.JobGuid);
            // AttachmentFilePath is assigned here, after the base constructor, and must be set
            // before ExecuteInternal reads it.
            SetAttachmentFilePath();
        }

        private void SetAttachmentFilePath()
        {
            var selectedJob = jobManager.Job;
            AttachmentFilePath = CommonUtils.GetJobAttachmentFilePath(attachment.FileName, jobManager.JobOperations.GetLocalPersistencyPath(),
                selectedJob.ObjectUniqueIdentifier.ToString());
        }

        protected override DialogMessage DownloadOperation(Action setAction)
        {
            var errorMessage = DialogMessage.None;

            // Each early exit calls setAction first, so the base wait ends at once instead of
            // running to its 45 second limit.
            if (!jobManager.Job.Attachments.Any(row => row.ObjectUniqueIdentifier == attachment.ObjectUniqueIdentifier))
            {
                errorMessage = DialogMessage.AttachmentGeneralError;
                setAction();
                return errorMessage;
            }
          
            var jobOperations = jobManager.JobOperations;
            if (jobOperations == null)
             
            {
                setAction();
                return DialogMessage.AttachmentGeneralError;
            }
            // The callback maps the download result to a dialog message and then releases the base
            // class's wait.
            jobOperations.DownloadAttachments(attachment, (e) =>
                 {
                     errorMessage = DownloadAttachmentAction(e);
                     setAction();
                 });

            return errorMessage;
        }
    }
}
