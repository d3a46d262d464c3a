/*
 * Shows the attachments of one test item within the selected job and wires each row with download
 * and delete commands bound to that item. Nothing is loaded in the constructor. SetCurrentItem
 * stores the item and builds the rows, and every other member reads currentTestItem, so
 * SetCurrentItem must be called first. Existence checks and uploads look the test up through the
 * selected job's JobManager by the item's TestObjectUniqueIdentifier.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.App;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowNG.ViewModels.Helper;
using Ralsanex.TestFlowNG.ViewModels.Jobs;

namespace Ralsanex.TestFlowNG.ViewModels.Attachments
{
    public class TestAttachmentsViewModel : BaseAttachmentsViewModel
    {
        /// <summary>
        /// Null until SetCurrentItem runs.
        /// </summary>
        private TestItemViewModel currentTestItem;

        public TestAttachmentsViewModel(TestFlowDialogService dialogService, ApplicationStates applicationStates, CloseTestAttachmentsCommand closedTestAttachments, 
            JobsViewModel jobsViewModel, IFileService fileService)
            : base(dialogService, closedTestAttachments, jobsViewModel, fileService)
        {

        }

        public void SetCurrentItem(TestItemViewModel testItemViewModel)
        {
            currentTestItem = testItemViewModel;
            this.InitializeAttachments();
        }

        public bool CheckTestExists()
        {
            var id = currentTestItem.TestObjectUniqueIdentifier;
            // A null result from GetTestOperationsFor is treated as the test not existing.
            var match = jobsViewModel.SelectedJob.JobManager.GetTestOperationsFor(id);
            if (match != null)
            {
                return true;
            }
            return false;
        }

        public bool CheckTestAttachmentExists(string filePath)
        {
            var id = currentTestItem.TestObjectUniqueIdentifier;

            // Uses the test found through the job manager rather than currentTestItem.Test, and
            // compares only the file name part of filePath with exact equality.
            var match = jobsViewModel.SelectedJob.JobManager.GetTestOperationsFor(id).Test.AttachmentFiles.FirstOrDefault(attachment => attachment.FileName == System.IO.Path.GetFileName(filePath));
            return match == null ? false : true;
        }

        public void UploadAttachment(string fileName, Action<TestAttachmentFileUploadEventArgs> callBackAction)
        {
            var id = currentTestItem.TestObjectUniqueIdentifier;
            var attachmentFile = Ralsanex.TestFlow.JobManager.Client.JobManager.Factory.CreateTestAttachmentFile(fileName);
            // The upload goes through the test's operations; completion comes back through
            // callBackAction.
            jobsViewModel.SelectedJob.JobManager.GetTestOperationsFor(id).AddTestAttachment(attachmentFile, callBackAction);
        }

        public void RefreshTestAttachment()
        {

            // Refreshes the item first so the rebuild reads its updated attachment list.
            currentTestItem.RefreshAttachments();
            this.InitializeAttachments();
        }

        protected ICommand CreateDownloadCommand(IAttachmentFile attachmentFile, TestItemViewModel tstItemViewModel)
        {
            // The attachment is cast to ITestAttachmentFile, so rows must hold test attachments,
            // which InitializeAttachments supplies.
            return new DownloadTestAttachmentCommand(dialogService, jobsViewModel.SelectedJob, (ITestAttachmentFile)attachmentFile, fileService, tstItemViewModel);
        }

        protected ICommand CreateDeleteTestAttachment(IAttachmentFile attachmentFile, TestItemViewModel testItemViewModel)
        {
            return new DeleteTestAttachmentCommand(dialogService, jobsViewModel.SelectedJob, testItemViewModel, jobsViewModel);
        }

        private void InitializeAttachments()
        {
           // Rows come from currentTestItem.Test.AttachmentFiles, newest first.
           FillAttachmentList(currentTestItem.Test.AttachmentFiles, currentTestItem);

            foreach (var attachment in AttachmentCollection)
            {
                attachment.DownloadAttachment = CreateDownloadCommand(attachment.AttachmentFile, currentTestItem);
                attachment.DeleteAttachmentCommand = CreateDeleteTestAttachment(attachment.AttachmentFile, currentTestItem);
                attachment.OnAttachmentDelete = () => OnAttachmentDeleted(attachment);
            }
        }

        /// <summary>
        /// Syncs the job and refreshes the item's attachments without rebuilding the rows; needs a
        /// current item whenever a job is selected.
        /// </summary>
        public override void UpdateAttachment()
        {
            if (jobsViewModel.SelectedJob != null)
            {
                jobsViewModel.SelectedJob.StartSync();
                currentTestItem.RefreshAttachments();
            }
        }
    }
}
