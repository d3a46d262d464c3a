/*
 * Downloads and opens an attachment that belongs to one test of a job, through the base download
 * command. Its cache path adds the test's guid to the file name, local persistency path and job
 * guid. DownloadOperation looks up the test's operations on the job manager before starting the
 * test download.
 */
using System;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Helper;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Tests;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class DownloadTestAttachmentCommand : BaseDownloadAttachmentCommand
    {
        private readonly ITestAttachmentFile attachment;
        private readonly TestItemViewModel testItemViewModel;

        public DownloadTestAttachmentCommand(TestFlowDialogService dialogService, JobViewModel jobViewModel, ITestAttachmentFile attachment,
                                             IFileService fileService, TestItemViewModel testItemViewModel)
            : base(dialogService, jobViewModel, fileService)
        {
            this.attachment = attachment;
            this.testItemViewModel = testItemViewModel;
            // Sets the path after the base constructor has loaded the job and captured jobManager,
            // which the path depends on.
            SetAttachmentFilePath();
        }

        private void SetAttachmentFilePath()
        {
            var testGuid = testItemViewModel.Test.ObjectUniqueIdentifier.ToString();
            var selectedJob = jobManager.Job;
            AttachmentFilePath = CommonUtils.GetTestAttachmentFilePath(attachment.FileName, jobManager.JobOperations.GetLocalPersistencyPath(),
                                                                       selectedJob.ObjectUniqueIdentifier.ToString(), testGuid);
        }

        protected override DialogMessage DownloadOperation(Action setAction)
        {
            var errorMessage = DialogMessage.None;

            var testOperations = jobManager.GetTestOperationsFor(testItemViewModel.Test.ObjectUniqueIdentifier);

            // No operations for the test on this job manager yields a general error; setAction is
            // still called so the base wait ends immediately.
            if (testOperations == null)
            {
                setAction();
                return DialogMessage.AttachmentGeneralError;
            }
            // An attachment no longer listed on the test is reported as a general error without
            // starting any download.
            if (!testOperations.Test.AttachmentFiles.Any(row => row.ObjectUniqueIdentifier == attachment.ObjectUniqueIdentifier))
            {
                errorMessage = DialogMessage.AttachmentGeneralError;
                setAction();
                return errorMessage;
            }

            testOperations.DownloadTestAttachment(attachment, (e) =>
                {
                    errorMessage = DownloadAttachmentAction(e);
                    setAction();
                });

            return errorMessage;
        }
    }
}
