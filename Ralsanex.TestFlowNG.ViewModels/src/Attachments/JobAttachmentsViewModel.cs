/*
 * Shows the attachments of the currently selected job and wires each row with download and delete
 * commands built against that job. Everything is read through jobsViewModel.SelectedJob, so that
 * selection must be set for these methods to work. Uploads go to the job's operations with a
 * caller callback. RefreshJobAttachment reloads the job's attachments and rebuilds the rows, while
 * UpdateAttachment only starts a sync and a refresh without rebuilding.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.App;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.JobManager.Definitions.EventArguments;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Helper;

namespace Ralsanex.TestFlowNG.ViewModels.Attachments
{
    public class JobAttachmentsViewModel : BaseAttachmentsViewModel
    {
        public JobAttachmentsViewModel(TestFlowDialogService dialogService, JobsViewModel jobsViewModel, CloseJobAttachmentsCommand closedJobAttachments, IFileService fileService)
            : base(dialogService, closedJobAttachments, jobsViewModel, fileService)
        {
            // Any failure while loading the attachments shows the DeletedJobInUse message and then
            // runs the close command, both inside TaskRunner.Current.RunNotOnUiThread.
            try
            {
                FillAttachmentList(jobsViewModel.SelectedJob.Job.Attachments);
                
                foreach (var attachment in AttachmentCollection)
                {
                    attachment.DownloadAttachment = CreateDownloadCommand(attachment.AttachmentFile);
                    attachment.DeleteAttachmentCommand = CreateDeleteJobAttachmentCommand(attachment.AttachmentFile);
                    // The foreach variable is fresh on each iteration, so each closure removes its
                    // own row.
                    attachment.OnAttachmentDelete = () => OnAttachmentDeleted(attachment);
                }
            }
            catch (Exception)
            {
                TaskRunner.Current.RunNotOnUiThread(() =>
                {
                    dialogService.ShowDialogAndWait(DialogMessage.DeletedJobInUse);
                    closedJobAttachments?.Execute(null);
                });
            }
        }

        public bool CheckJobAttachmentExists(string filePath)
        {
            // Compares only the file name part of the path, with exact string equality; for
            // example, a path ending in /docs/report.pdf matches an attachment named report.pdf.
            var matchAttachmentFile = jobsViewModel.SelectedJob.Job.Attachments.FirstOrDefault(attachment => attachment.FileName == System.IO.Path.GetFileName(filePath));
            return matchAttachmentFile == null ? false : true;
        }

        public void UploadAttachment(string fileName, Action<JobAttachmentFileUploadEventArgs> callBackAction)
        {
            var attachmentFile = Ralsanex.TestFlow.JobManager.Client.JobManager.Factory.CreateAttachmentFile(fileName);
            // Completion is reported through callBackAction; this method does not touch
            // AttachmentCollection.
            jobsViewModel.SelectedJob.JobManager.JobOperations.AddJobAttachments(attachmentFile, callBackAction);
        }

        public void RefreshJobAttachment()
        {
            jobsViewModel.SelectedJob.RefreshAttachment();
            // Rebuild after refreshing so the new rows and their commands reflect the reloaded
            // list.
            this.InitializeAttachments();
        }

        private void InitializeAttachments()
        {
            FillAttachmentList(jobsViewModel.SelectedJob.Job.Attachments);

            foreach (var attachment in AttachmentCollection)
            {
                attachment.DownloadAttachment = CreateDownloadCommand(attachment.AttachmentFile);
                attachment.DeleteAttachmentCommand = CreateDeleteJobAttachmentCommand(attachment.AttachmentFile);
                attachment.OnAttachmentDelete = () => OnAttachmentDeleted(attachment);
            }
        }

        protected ICommand CreateDownloadCommand(IAttachmentFile attachmentFile)
        {
            return new DownloadJobAttachmentCommand(dialogService, jobsViewModel.SelectedJob, attachmentFile, fileService);
        }

        protected ICommand CreateDeleteJobAttachmentCommand(IAttachmentFile attachmentFile)
        {
            return new DeleteJobAttachmentCommand(dialogService, jobsViewModel.SelectedJob, jobsViewModel);
        }

        public void StartJobSync()
        {
            if(jobsViewModel.SelectedJob != null)
            {
                jobsViewModel.SelectedJob.StartSync();
            }
        }

        /// <summary>
        /// Starts a sync and refreshes the job's attachments but leaves AttachmentCollection as it
        /// is; does nothing when no job is selected.
        /// </summary>
        public override void UpdateAttachment()
        {
            if (jobsViewModel.SelectedJob != null)
            {
                jobsViewModel.SelectedJob.StartSync();
                jobsViewModel.SelectedJob.RefreshAttachment();
            }
        }
    }
}
