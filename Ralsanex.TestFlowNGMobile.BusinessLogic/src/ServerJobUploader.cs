/*
 * Uploads one locally stored job at a time and decides whether its local copy should be kept.
 * UploadJobToServer first checks the job against the caller's server list through CanJobDelete and
 * skips the job open in the app, which JobHandler.LoadJob records through SetOpenedJob. For an
 * unsynced job it asks JobManager to mirror the job and blocks on an auto-reset wait handle, which
 * the JobManager events, OnError and Dispose set to end the wait. The finally block raises
 * JobUploadComplete and detaches the handlers; for any job other than the opened one it may delete
 * the local copy and releases its JobManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.TFSCommunication;
using Ralsanex.TestFlow.Utility.Network;
namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    public sealed class ServerJobUploader : IServerJobUploader
    {
        #region Member Variables

        private const string TAG = "ServerJobUploader";

        /// <summary>
        /// Singleton with lock
        /// </summary>
        private static readonly object JobUploaderLock = new object();

        /// <summary>
        /// Singleton instance of ServerJobUploader
        /// </summary>
        private static IServerJobUploader serverJobUploader;

        /// <summary>
        /// Static, so all instances share it. JobHandler.LoadJob sets it, and UploadJobToServer
        /// compares against it so the job the user has open is neither uploaded, deleted nor
        /// released.
        /// </summary>
        private static Guid openedJobId;

        /// <summary>
        /// Holds the job being uploaded from just before OnJobSyncStarted until the finally block,
        /// and Guid.Empty otherwise. The event handlers use it to tag logs and errors.
        /// </summary>
        private Guid currentInProgressJob;

        /// <summary>
        /// EvenWaitHandle to wait until Job is uploaded
        /// </summary>
        private readonly EventWaitHandle waitHandle;

        /// <summary>
        /// Flag to check if Job to Upload is disposed
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Flag to check if Job to Upload is Error out
        /// </summary>
        private bool isError;

        /// <summary>
        /// Flag to check if Job to Upload is Synced to Server
        /// </summary>
        private bool isJobSynced;

        #endregion

        #region Public Events

        public event EventHandler<ExceptionEventArgs<TestFlowUploadException>> JobUploadErrorEvent;

        public event EventHandler<EventArgs<bool>> JobUploadComplete;

        public event EventHandler<EventArgs> JobSyncStarted;

        #endregion
        #region Public Properties

        /// <summary>
        /// Get or set the JobSummaryDownloader instance
        /// </summary>
        public IServerJobSummaryDownloader JobSummaryDownloader { get; set; }

        public Guid CurrentInProgressJob
        {
            get
            {
                return currentInProgressJob;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// private ServerJobUploader constructor
        /// </summary>
        private ServerJobUploader()
        {
            // Auto-reset means each Set releases one WaitOne and the handle then returns to
            // non-signalled, so the wait it releases consumes the signal.
            this.waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Factory method return IServerJobUploader instance
        /// </summary>
        /// <returns>IServerJobUploader</returns>
        public static IServerJobUploader CreateServerJobUploader()
        {
            lock (JobUploaderLock)
            {
                if (serverJobUploader == null)
                {
                    serverJobUploader = new ServerJobUploader();
                }
            }

            return serverJobUploader;
        }

        public static void SetOpenedJob(Guid jobId)
        {
            Log.Debug(TAG, "SetOpenedJob: " + jobId.ToString());
            openedJobId = jobId;
        }
        #endregion

        #region IServerJobUploader

        public void UploadJobToServer(IJobSummary localJobSummary, IList<JobSummary> serverAllJobSummaries, JobListFilterOptions filterOptions, string accessToken, bool isJobListView)
        {
            // These flags are reset for each upload, so results from an earlier upload cannot leak
            // into this one's completion event or delete decision.
            var canJobDelete = false;
            isJobSynced = false;
            isError = false;
            if (openedJobId == localJobSummary.JobId)
            {
                Log.LogDebug(this, "Job to Upload is already opened: " + localJobSummary.JobId.ToString());
                // If this check returns true, the short-circuit in the try block skips the second
                // CanJobDelete call.
                if (isJobListView)
                {
                    canJobDelete = CanJobDelete(localJobSummary, serverAllJobSummaries, filterOptions, accessToken);
                }
            }

            IJobManager jobManager = null;
            try
            {
                // True means the job is a synced template that the server no longer has. The
                // method returns without uploading, and for a non-opened job the finally block
                // removes it through DeleteInactiveJob, since no server entry exists and no error
                // was recorded.
                if (canJobDelete || CanJobDelete(localJobSummary, serverAllJobSummaries, filterOptions, accessToken))
                {
                    return;
                }

                // The opened job's JobManager is the one JobHandler.LoadJob set to OnDemand, so it
                // is left alone here.
                if (openedJobId == localJobSummary.JobId)
                {
                    return;
                }

                if (!localJobSummary.IsSynced)
                {
                    // Offline returns before JobSyncStarted, but the finally block still raises
                    // JobUploadComplete with false.
                    if (!SynchronizationService.Instance.Online)
                    {
                        Log.LogDebug(this, "Network OFFLINE: " + localJobSummary.JobId.ToString());
                        return;
                    }

                    currentInProgressJob = localJobSummary.JobId;

                    OnJobSyncStarted();
                    Log.LogDebug(this, string.Format("UploadJobToServer : OnJobSyncStarted {0}", localJobSummary.JobId));

                    Log.LogDebug(this, "Uploading Job data: " + localJobSummary.JobId.ToString());

                    jobManager = JobManager.For(localJobSummary.JobId);
                    // The sync is started only once the handlers are attached, so none of its
                    // events is missed; a job that another sync sent before that needs no wait.
                    jobManager.JobSyncedToServer += this.JobManager_OnJobSyncToServer;
                    jobManager.OnException += this.JobManager_OnException;
                    jobManager.JobUpdated += this.JobManager_OnJobUpdate;
                    jobManager.SynchroActive = true;
                    jobManager.SynchroLevel = SynchroLevel.DownUpMirror;
                    Log.LogDebug(this, "WaitOne for Job to Upload: " + localJobSummary.JobId.ToString());
                    // The wait is skipped after Dispose, when the job already reports itself
                    // synced, or when the job is not an IJobInternal. Otherwise it ends on the
                    // first of JobSyncedToServer, JobUpdated, OnException, OnError or Dispose.
                    if (!isDisposed && jobManager.Job is IJobInternal job && !job.IsJobSynced)
                    {
                        waitHandle.WaitOne();
                    }
                    isError = false;
                }
            }
            catch (WebException ex)
            {
                // Socket-level failures return without raising JobUploadErrorEvent; the finally
                // block still reports completion.
                var isSocketWebException = ex.GetBaseException() as SocketException;
                if (isSocketWebException != null)
                {
                    Log.LogDebug(this, "Ignore SocketException: " + isSocketWebException.Message);
                    return;
                }
                Log.LogError(this, "WebException:", localJobSummary.JobId.ToString(), Log.LogFormat(ex));
                var errorResponse = ErrorResponseCodes.UploadFailed;
                // Name resolution failure maps to UnreachableServer; every other WebException
                // status maps to UploadFailed.
                if (ex.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    errorResponse = ErrorResponseCodes.UnreachableServer;
                }
                TestFlowUploadException testFlowUploadException = new TestFlowUploadException(ex.ToString(), errorResponse, localJobSummary.JobId);
                OnError(this, new ExceptionEventArgs<TestFlowUploadException>(testFlowUploadException));
            }
            catch (Exception ex)
            {
                Log.LogError(this, "Exception:", localJobSummary.JobId.ToString(), Log.LogFormat(ex));
                TestFlowUploadException testFlowUploadException = new TestFlowUploadException(ex.ToString(), ErrorResponseCodes.UploadFailed, localJobSummary.JobId);
                OnError(this, new ExceptionEventArgs<TestFlowUploadException>(testFlowUploadException));
            }
            finally
            {
                Log.LogDebug(this, string.Format(" UploadJobToServer: OnJobUploadCompleted {0} Upload {1}", localJobSummary.JobId, isJobSynced));
                // Raised on every path, including early returns; isJobSynced is false unless this
                // upload reported a sync.
                this.OnJobUploadCompletedStatus(isJobSynced);
                Log.LogDebug(this, string.Format("SET WaitHandle - ServerJobUploader: {0}", localJobSummary.JobId));
                // Clears any signal left from this upload, such as an OnError call or a late
                // JobUpdated after the wait ended, so the next upload's WaitOne does not return at
                // once.
                this.waitHandle.Reset();

                currentInProgressJob = Guid.Empty;

                if (jobManager != null)
                {
                    // All handlers attached for this upload are detached here.
                    jobManager.JobSyncedToServer -= this.JobManager_OnJobSyncToServer;
                    jobManager.OnException -= this.JobManager_OnException;
                    jobManager.JobUpdated -= this.JobManager_OnJobUpdate;
                }
                // Non-opened jobs get the delete check and have their JobManager released here,
                // including jobs that returned early from the try block.
                if (openedJobId != localJobSummary.JobId)
                {
                    DeleteInactiveJob(localJobSummary, serverAllJobSummaries);
                    Log.LogDebug(this, "Releasing JobManager: " + localJobSummary.JobId.ToString());
                    JobManager.Release(localJobSummary.JobId);
                }
                else
                {
                    Log.LogDebug(this, "Skipped Releasing JobManager, as Job already opened: " + localJobSummary.JobId.ToString());
                }

            }
        }

        private void JobManager_OnJobUpdate(object sender, JobEntityChangeEventArg<ISynchroObject> eventArgs)
        {
            Log.LogDebug(this, "SET: JobManager_OnJobUpdate calls");
            // Any job update ends the wait, not only a completed sync.
            this.waitHandle.Set();
        }

        private void JobManager_OnException(object sender, ExceptionEventArgs<Exception> e)
        {
            Log.LogDebug(this, string.Format("SET: JobManager_OnException - DownloadServerJobInternal: {0}", currentInProgressJob));
            // Set before the socket check, so even an ignored error releases the waiting upload.
            this.waitHandle.Set();

            var exception = e.InnerException as ServerPersistencyException;
            if (exception?.ErrorReason == ServerPersistencyErrorReason.SocketException)
            {
                Log.LogDebug(this, "JobManager_OnException: Ignoring SocketException: " + e.InnerException?.ToString());
                return;
            }

            Log.LogError(this, "JobManager_OnException: {0}", currentInProgressJob.ToString(), Log.LogFormat(e.InnerException));

            var ex = new TestFlowUploadException(e.InnerException.ToString(), ErrorResponseCodes.UploadFailed, currentInProgressJob);
            OnError(this, new ExceptionEventArgs<TestFlowUploadException>(ex));
        }

        public void Dispose()
        {
            // isDisposed is never cleared, so every later upload on this instance skips the wait;
            // the Set releases an upload that is blocked now.
            isDisposed = true;
            if(waitHandle != null)
            {
                Log.LogDebug(this, string.Format("SET waitHandle Dispose: {0}", currentInProgressJob));
                waitHandle.Set();
            }

        }
        #endregion

        #region Private methods

        /// <summary>
        /// Returns true only for a job that is missing from the given list, is a synced template,
        /// and is also missing from a freshly fetched list of all server jobs. Any other missing
        /// job gets a placeholder summary added to the caller's list. A second check in the same
        /// upload then finds it and returns false, and DeleteInactiveJob sees the placeholder with
        /// the local category.
        /// </summary>
        private bool CanJobDelete(IJobSummary localJobSummary, IList<JobSummary> serverAllJobSummaries, 
                                  JobListFilterOptions filterOptions, string accessToken)
        {
            var isJobOnServer = serverAllJobSummaries.Any(x => new Guid(x.jobId) == localJobSummary.JobId);
            if (!isJobOnServer)
            {
                Log.LogDebug(this, "Job is NOT on server: " + localJobSummary.JobId.ToString());
                //delete a synced template job
                if (localJobSummary.JobType == JobType.AsTemplate && localJobSummary.IsSynced)
                {
                    // This replaces only the local reference; the caller's list does not receive
                    // the fetched summaries.
                    serverAllJobSummaries = JobSummaryDownloader.GetServerJobSummaryList("All", filterOptions, accessToken).ToList();
                    isJobOnServer = serverAllJobSummaries.Any(x => new Guid(x.jobId) == localJobSummary.JobId);
                    Log.LogDebug(this, "Job will be deleted: " + localJobSummary.JobId.ToString() + " IsJobOnServer " + isJobOnServer);
                    return !isJobOnServer;
                }
                else
                {
                    Log.LogDebug(this, "Job will NOT be deleted: " + localJobSummary.JobId.ToString());
                    //add to all jobs to skip try to upload
                    var jobSummary = new JobSummary
                    {
                        jobId = localJobSummary.JobId.ToString(),
                        category = localJobSummary.JobCategory.ToString()
                    };

                    serverAllJobSummaries.Add(jobSummary);

                }
            }
            return false;
        }

        /// <summary>
        /// Handles the job synced to server event.
        /// </summary>
        /// <param name="sender">Object of the sender</param>
        /// <param name="e">True or False </param>
        private void JobManager_OnJobSyncToServer(object sender, EventArgs<bool> e)
        {
            Log.LogDebug(this, "SET waitHandle - Job Sync To Server: " + this.currentInProgressJob.ToString());
            isJobSynced = e.Data;
            this.waitHandle.Set();
        }

        private void DeleteInactiveJob(IJobSummary localJobSummary, IList<JobSummary> serverAllJobSummaries)
        {
            JobSummary jobSummary = null;
            if(serverAllJobSummaries.Any())
            {
                jobSummary = serverAllJobSummaries.FirstOrDefault(summary => new Guid(summary.jobId) == localJobSummary.JobId &&
                                                                   (summary.category == JobCategory.Active.ToString() || summary.category == JobCategory.Finalized.ToString()));
            }
            
            // Example: the server lists the job only under a category other than Active or
            // Finalized, the local summary is synced and no error was recorded, so the local copy
            // is deleted. A placeholder from CanJobDelete carrying an Active local category keeps
            // it.
            if (jobSummary == null && localJobSummary.IsSynced && !this.isError)
            {
                Log.LogDebug(this, "Local Job Delete: " + this.currentInProgressJob.ToString());
                JobManager.DeleteLocalJob(localJobSummary.JobId, false);
            }
        }

        private void OnError(object sender, ExceptionEventArgs<TestFlowUploadException> e)
        {
            Log.LogDebug(this, "SET waitHandle On Error: " + this.currentInProgressJob.ToString());
            // Releases the waiting upload before recording the error, so the failure ends the
            // wait.
            waitHandle.Set();

            // DeleteInactiveJob reads this in the finally block, so an error raised from the catch
            // blocks keeps the local copy.
            isError = true;

            JobUploadErrorEvent?.Invoke(sender, e);
        }

        private void OnJobUploadCompletedStatus(bool JobUploadCompletedStatus)
        {
            // Called from the finally block before currentInProgressJob is cleared, so the log
            // still shows the job id.
            Log.LogDebug(this, string.Format("Upload Completed: {0}", currentInProgressJob));

            JobUploadComplete?.Invoke(this, new EventArgs<bool>(JobUploadCompletedStatus));
        }

        private void OnJobSyncStarted()
        {
            Log.LogDebug(this, string.Format("Upload Start: {0}", currentInProgressJob));

            JobSyncStarted?.Invoke(this, new EventArgs());
        }

        #endregion
    }
}
