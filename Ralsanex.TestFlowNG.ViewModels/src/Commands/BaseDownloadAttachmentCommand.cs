/*
 * Base for commands that open an attachment file, downloading it first when it is not cached
 * locally. The constructor loads the job through JobHandler and keeps its job manager. Subclasses
 * set AttachmentFilePath and supply DownloadOperation, which must invoke the action it is given
 * once it finishes. ExecuteInternal opens a cached file directly. Otherwise, when online, it runs
 * DownloadAttachment under a progress indicator, which waits on an AutoResetEvent for that signal,
 * and then opens the file if it now exists or shows the matching error dialog.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Ralsanex.Mvvm;
using Ralsanex.Mvvm.Dialog;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Helper;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public abstract class BaseDownloadAttachmentCommand : ExecutingDelegateCommand
    {
        private readonly TestFlowDialogService dialogService;
        private readonly IFileService fileService;
        protected readonly IJobManager jobManager;
        protected abstract DialogMessage DownloadOperation(Action setAction);

        /// <summary>
        /// Local path of the cached attachment; derived classes assign it in their constructors,
        /// after this base constructor has run.
        /// </summary>
        protected string AttachmentFilePath
        {
            get;
            set;
        }
        
        protected BaseDownloadAttachmentCommand(TestFlowDialogService dialogService, JobViewModel jobViewModel, IFileService fileService) : base(true)
        {
            this.dialogService = dialogService;
            this.fileService = fileService;
            // jobManager is whatever JobHandler reports as current right after this load, and the
            // field keeps the manager captured here.
            JobHandler.Self().LoadJob(jobViewModel.JobGuid);
            jobManager = JobHandler.Self().CurrentJobManager;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return true;
        }

        /// <summary>
        /// If the file is already downloaded it is opened.
        /// Otherwise it is downloaded when online and then opened.
        /// </summary>
        /// <param name="parameter"></param>
        protected override void ExecuteInternal(object parameter)
        {
            if (File.Exists(AttachmentFilePath))
            {
                // A cache hit updates the file's last access time and opens it without any network
                // check.
                File.SetLastAccessTime(AttachmentFilePath, DateTime.Now);
                fileService.OpenFile(AttachmentFilePath);
                return;
            }
            var errorMessage = DialogMessage.None;
            if (!SynchronizationService.Instance.Online)
            {
                if (!File.Exists(AttachmentFilePath))
                {
                    errorMessage = DialogMessage.CannotDownloadAttachmentOffline;
                }
            }
            else
            {
                var progress = dialogService.DisplayProgress(ResourceTestFlowMobile.MEASUREMENT_FILE_DOWNLOAD_INPROGRESS);

                try
                {
                    errorMessage = DownloadAttachment();
                }
                finally
                {
                    // The progress indicator is closed in finally, so an exception from the
                    // download still removes it.
                    progress.DisposeAndWait();
                }
            }

            if (errorMessage != DialogMessage.None)
            {
                dialogService.ShowDialogAndWait(errorMessage);
                return;
            }

            // Online state is read again because it may have changed while the download ran;
            // offline here shows the offline dialog rather than opening anything.
            if (!SynchronizationService.Instance.Online)
            {
                dialogService.ShowDialog(DialogMessage.CannotDownloadAttachmentOffline);
                return;
            }

            if (File.Exists(AttachmentFilePath))
            {
                fileService.OpenFile(AttachmentFilePath);
                return;
            }

            // Reached when the download reported no error but no file exists at
            // AttachmentFilePath.
            dialogService.ShowDialogAndWait(DialogMessage.AttachmentGeneralError);
        }

        private DialogMessage DownloadAttachment()
        {
            if (File.Exists(AttachmentFilePath))
            {
                File.Delete(AttachmentFilePath);
            }

            var ret = DialogMessage.None;
            using (var resetEvent = new AutoResetEvent(false))
            {
                // Signals the wait below; if the signal arrives after the wait has timed out and
                // the event has been disposed, the ObjectDisposedException is swallowed.
                Action action = () => { try { resetEvent.Set(); } catch (ObjectDisposedException) { } };
                ret = DownloadOperation(action);
                // Blocks for at most 45000 ms (45 s); the result returned is the one
                // DownloadOperation returned.
                resetEvent.WaitOne(45000);
            }

            return ret;
        }

        /// <summary>
        /// Maps a finished download to a dialog: a downloaded file gives None and a failure gives
        /// DownloadAttachmentError, except a WebException whose HTTP response is 404 Not Found,
        /// which gives AttachmentGeneralError.
        /// </summary>
        protected static DialogMessage DownloadAttachmentAction(FileDownloadEventArgs args)
        {
            var message = DialogMessage.None;

            if (!args.IsFileDownloaded)
            {
                message = DialogMessage.DownloadAttachmentError;
                var we = args.Exception as WebException;

                if (we?.Response != null && ((HttpWebResponse)we.Response).StatusCode == HttpStatusCode.NotFound)
                {
                    message = DialogMessage.AttachmentGeneralError;
                }
            }

            return message;
        }
    }
}
