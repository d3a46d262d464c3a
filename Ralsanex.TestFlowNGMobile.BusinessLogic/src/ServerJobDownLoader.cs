using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.TFSCommunication;
using Newtonsoft.Json.Linq;
using VerificationStatus = Ralsanex.TestFlow.JobManager.Definitions.VerificationStatus;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    /// <summary>
    /// Server job downloader.
    /// </summary>
    public class ServerJobDownLoader : IServerJobDownloader, IDisposable
    {
        private List<TestFlowDownloadException> exceptions = new List<TestFlowDownloadException>();
        const string TAG = nameof(ServerJobDownLoader);
        static readonly object Lock = new object();
        /// <summary>
        /// Static so the job open in the UI is seen by every caller; that job is never synced or
        /// released here.
        /// </summary>
        static Guid openedJobId;
        /// <summary>
        /// AutoReset: each Set wakes exactly one WaitOne, so every wait below needs its own signal.
        /// </summary>
        private readonly EventWaitHandle waitHandle;
        /// <summary>
        /// The service access.
        /// </summary>
        private IJobManagerConfiguration jobManagerConfiguration;

        static IServerJobDownloader serverJobDownloader;

        /// <summary>
        /// Monitor Job Updation Activity
        /// </summary>
        private DateTime dtLastUpdate;

        /// <summary>
        /// Gets or sets the job Id to download.
        /// </summary>
        /// <returns>The job to be downloaded.</returns>
        private Guid currentInProgressJob;
        private bool isJobSynced;
        private bool jobUpdateStarted;
        private bool isDisposed;

        /// <summary>
        /// Event gets fired while Error
        /// </summary>
        public event EventHandler<ExceptionEventArgs<TestFlowDownloadException>> JobDownloadErrorEvent;

        /// <summary>
        /// Event gets fired while Error
        /// </summary>
        public event EventHandler<EventArgs> JobSyncStarted;

        /// <summary>
        /// Event gets fired when server job list download complete and return success status.
        /// </summary>
        public event EventHandler<EventArgs<bool>> ServerJobDownloadAsyncCompleted;

        /// <summary>
        /// Triggered when job update is happened
        /// </summary>
        public event EventHandler<JobEntityChangeEventArg<ISynchroObject>> JobUpdateEvent;

        public Guid CurrentInProgressJob => currentInProgressJob;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Ralsanex.TestFlowNGMobile.BusinessLogic.ServerJobDownLoader"/> class.
        /// </summary>
        private ServerJobDownLoader()
        {
            waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        }

        public IJobManagerConfiguration JobManagerConfiguration
        {
            get => jobManagerConfiguration;
            set => jobManagerConfiguration = value;
        }

        /// <summary>
        /// Creates the server job downloader.
        /// </summary>
        /// <returns>The server job downloader.</returns>
        public static IServerJobDownloader CreateServerJobDownloader()
        {
            // Lock makes creation once-only when several threads ask at the same time.
            lock (Lock)
            {
                if (serverJobDownloader == null)
                {
                    serverJobDownloader = new ServerJobDownLoader();
                }
            }
            return serverJobDownloader;
        }

        public static void SetOpenedJob(Guid jobId)
        {
            Log.Debug(TAG, "SetOpenedJob: " + jobId.ToString());
            openedJobId = jobId;
        }

        /// <summary>
        /// Signals the handle so a thread blocked in a download can return; the flag stops later
        /// waits.
        /// </summary>
        public void Dispose()
        {
            isDisposed = true;
            if (waitHandle != null)
            {
                Log.LogDebug(this, $"SET waitHandle - Dispose: {currentInProgressJob}");
                waitHandle.Set();
            }
        }
        /// <summary>
        /// Downloads the job and its configuration files.
        /// compares the updated on timestamp of the locally available Job list with the downloaded.
        /// if the updated time of the downloaded Job List is greater than local job list then downloads the job.
        /// </summary>
        public void DownloadServerJob(JobSummary serverJobSummary, CancellationToken cancelToken)
        {
            // Also marks this job as processed, so the list of collected errors starts empty for
            // it.
            if (cancelToken.IsCancellationRequested)
            {
                return ;
            }
            Log.LogDebug(this, "DownloadServerJobsInternal - Start");
            //Clean the Exception List.
            exceptions.Clear();

            var JobId = new Guid(serverJobSummary.jobId);
            Log.LogDebug(this, "DownloadServerJobsInternal - Get the local job summaries.");
            IEnumerable<IJobSummary> localJobList = JobManager.GetLocalJobList();
            // A job that is deleted locally is never fetched again.
            var localJobSummary = localJobList.FirstOrDefault(summary => summary.JobId == JobId);

            // the requested local job is deleted, so the requested job will not be downloaded.
            if (localJobSummary != null && localJobSummary.IsDeleted)
            {
                return;
            }
            // A job with no local copy counts as synced, so no sync-started event is raised for a
            // first download.
            bool ServerJobIsLocallySynced = true;
            
            if (localJobSummary!=null)
            {
                ServerJobIsLocallySynced = localJobSummary.IsSynced;
            }
            if (IsUpdateAvailable(localJobSummary, serverJobSummary))
            {
                DownloadServerJobInternal(serverJobSummary, ServerJobIsLocallySynced, cancelToken);
            }
        }

        /// <summary>
        /// A missing local job always needs a download. Otherwise an update is needed when either
        /// the local job or test offset is below the server one, e.g. local 5 and 7 against server
        /// 5 and 8.
        /// </summary>
        bool IsUpdateAvailable(IJobSummary localJobSummary, JobSummary serverJobSummary)
        {
            var jobId = new Guid(serverJobSummary.jobId);
            var jobFolderPath = Path.Combine(Utility.GetJobFolderPath(), serverJobSummary.jobId);
            var jobOffsetFilePath = Path.Combine(jobFolderPath, "JobOffSet.txt");
            var testOffsetFilePath = Path.Combine(jobFolderPath, "TestOffSet.txt");
            OffsetValues offsetValues = new OffsetValues();
            if (localJobSummary == null)
            {
                return true;
            }

            // A missing or unreadable offset file leaves -1, which forces a download.
            if (File.Exists(testOffsetFilePath))
            {
                offsetValues.TestOffset = ReadOffset(testOffsetFilePath);
            }

            if (File.Exists(jobOffsetFilePath))
            {
                offsetValues.JobOffset = ReadOffset(jobOffsetFilePath);
            }

            bool updateAvailable = (offsetValues.JobOffset < serverJobSummary.jobOffset || offsetValues.TestOffset < serverJobSummary.testOffset);
            Log.LogDebug(this, $"Update Available: {updateAvailable} Job: {jobId}");

            if (!updateAvailable)
                return false;

            Log.LogDebug(this, $"Update Available: Local JobOffset: {offsetValues.JobOffset}, Server JobOffset: {serverJobSummary.jobOffset}");
            Log.LogDebug(this, $"Update Available: Local TestOffset: {offsetValues.TestOffset}, Server TestOffset: {serverJobSummary.testOffset}");

            return true;
        }

        /// <summary>
        /// Reads the Offset timestamp.
        /// <param name="offsetFilePath">Offset File Path.</param>
        /// </summary>
        /// <returns></returns>
        long ReadOffset(string offsetFilePath)
        {
            // Expects JSON holding an "offsetId" number; any read or parse failure returns -1.
            long offsetId = -1;
            try
            {
                using (StreamReader file = new StreamReader(offsetFilePath))
                {
                    JObject offsetAttributes = JObject.Parse(file.ReadToEnd());
                    offsetId = (long)offsetAttributes["offsetId"];
                }
                return offsetId;
            }
            catch (Exception e)
            {
                Log.LogDebug(this, e);
                return offsetId;
            }
        }

        private void DownloadServerJobInternal(JobSummary jobSummary, bool isLocalJobSynced, CancellationToken cancelToken)
        {
            try
            {
                Log.LogDebug(this, "DownloadServerJobInternal: " + jobSummary.jobId);
                Guid JobId = new Guid(jobSummary.jobId);

                // The job open in the UI is skipped so it is not changed underneath the user.
                if (openedJobId == JobId)
                {
                    Log.LogDebug(this, "Job to Download is already opened: " + JobId.ToString());
                    return;
                }
                IJobManager jobManager = null;
                try
                {

                if (cancelToken.IsCancellationRequested)
                    return ;
                    // Setting the current prog
                    currentInProgressJob = JobId;
                    isJobSynced = false;

                    // Sending the Event that JOB SYNCHRONIZATION IS STARTED, now the progress bar can be activated
                    if(!isLocalJobSynced)
                    {
                        // Progress is only shown for a job that already exists locally and is
                        // unsynced.
                        OnJobSyncStarted();
                    }

                    // Creating the JobManager object 
                    jobManager = JobManager.For(JobId);
                    
                    // To complete the Job Synchronisation the app has to be polled while the sync takes place to confirm that sync has ended
                    jobManager.OnJobComplete += JobManager_OnJobComplete;
                    // Exception Handling
                    jobManager.OnException += JobManager_OnException;

                    // if the job is not yet available locally, just wait for the event job complete
                    if (jobManager.Job == null)
                    {
                        // waiting for JobManager_OnJobComplete
                        if (!isDisposed)
                        {
                            Log.LogDebug(this,$"WAITONE 1 - DownloadServerJobInternal: {jobSummary.jobId}");
                            waitHandle.WaitOne();
                        }
                        DownloadJobConfigurationFiles(jobManager);
                    }
                    // the job is available locally
                    else
                    {
                        dtLastUpdate = DateTime.Now;

                        //jobManager event where the updated attribute is amended
                        jobManager.JobUpdated += JobManager_OnJobUpdate;
                        jobManager.JobSyncedToServer += JobManager_OnJobSyncToServer;

                        // If there is any exception waiting for more time is not required
                        if (!exceptions.Any())
                        {
                            // waiting for JobManager_OnJobSyncToServer
                            if (!isDisposed)
                            {
                                Log.LogDebug(this,$"WAITONE 2 - DownloadServerJobInternal: {jobSummary.jobId}");
                                // The first wait is released by the first job update, the
                                // sync-to-server event, an exception, or Dispose.
                                waitHandle.WaitOne();
                            }
                            // JobManager.OnJobSyncedToServer event does not work if no attributes are updated on server job, hence waiting for job complete event
                            if (!isDisposed)
                            {
                                Log.LogDebug(this,$"WAITONE 3 - DownloadServerJobInternal: {jobSummary.jobId}");
                                // Bounded to 120 seconds because the sync event does not fire when
                                // no attributes changed.
                                waitHandle.WaitOne(TimeSpan.FromSeconds(120));
                                
                            }
                        }

                        // With no update received, nothing changed, so polling the sync state is
                        // skipped.
                        if (!jobUpdateStarted)
                            return;

                        //waiting for synchronization complete i.e SynchroState.None
                        while (jobManager.SynchroState == SynchroState.ItemSync)
                            System.Threading.Thread.Sleep(2000);
                    }
                }
                catch (Exception ex)
                {
                    Log.LogError(this, ex);
                }
                finally
                {
                    Log.LogDebug(this,$"SET finally WaitHandle - DownloadServerJobInternal: {jobSummary.jobId}");
                    // Clears any signal left over so the next job does not pass its first wait at
                    // once.
                    waitHandle.Reset();

                    currentInProgressJob = Guid.Empty;
                    jobUpdateStarted = false;

                    if (jobManager != null)
                    {
                        // un-subscribing the events
                        jobManager.OnJobComplete -= JobManager_OnJobComplete;
                        jobManager.OnException -= JobManager_OnException;
                        jobManager.JobSyncedToServer -= JobManager_OnJobSyncToServer;
                        // Unsubscribing matters because the job manager may outlive this call and
                        // would still signal this handle.
                        jobManager.JobUpdated -= JobManager_OnJobUpdate;
                    }
                    // release the JOb Manager from the factory.
                    if (openedJobId != JobId)
                    {
                        Log.LogDebug(this, "Releasing JobManager: " + jobSummary.jobId);
                        JobManager.Release(JobId);
                    }
                    else
                    {
                        Log.LogDebug(this, "Skipped Releasing JobManager, as Job already opened: " + jobSummary.jobId);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError(this, ex);

                Log.LogDebug(this, "SET waitHandle Exception - DownloadServerJobInternal: " + jobSummary.jobId);
                // Wakes any waiter and reports the failure through the same path as job manager
                // exceptions.
                waitHandle.Set();
                JobManager_OnException(this, new ExceptionEventArgs<Exception>(ex));
            }
        }

        void JobManager_OnJobSyncToServer(object sender, EventArgs<bool> e)
        {
            // Kept so the later completion event can report whether the job reached the server.
            isJobSynced = e.Data;
            waitHandle.Set();
        }

        /// <summary>
        /// If there are any differences in the job details , updates the data base 
        /// with the new changes and downloads the configuration file for the job.
        /// </summary>
        void JobManager_OnJobUpdate(object sender, JobEntityChangeEventArg<ISynchroObject> e)
        {
           Log.LogDebug(this,$" JobManager_OnJobUpdate: {currentInProgressJob} m_jobUpdateStarted: {jobUpdateStarted}");
            // Only the first update of a download releases the first wait and sets the flag; later
            // updates just refresh the time and forward the event.
            if (!jobUpdateStarted)
            {
            Log.LogDebug(this,$"SET waitHandle - JobManager_OnJobUpdate - DownloadServerJobInternal: {currentInProgressJob}");
                waitHandle.Set();
                jobUpdateStarted = true;
            }
              // track the current time for download status
            UpdateLastUpdatedDate();

            // invoking external event - OnJobUpdate
            JobUpdateEvent?.Invoke(sender, e);

            // Download the Configuration File
            if(e.ChangeEntity is IConfigurationFile)
            {
                var jobManager = sender as IJobManager;
                var configurationFile = (IConfigurationFile)e.ChangeEntity;
               if (jobManager != null)
                {
                    // A changed configuration file is fetched again at once; the result callback
                    // is ignored.
                    jobManager.JobOperations.DownloadConfiguration(configurationFile, configurationFileDownloadEventArgs => { });
                }
            }

        }

        /// <summary>
        /// Downloads the configuration files of the job.
        /// </summary>
        void DownloadJobConfigurationFiles(IJobManager jobManager)
        {
            if (jobManager?.Job == null)
                return;

            foreach (var configurationFile in jobManager.Job.ConfigurationFiles)
            {
                    // Downloads are started one after another, and their results are ignored here.
                    jobManager.JobOperations.DownloadConfiguration(configurationFile, configurationFileDownloadEventArgs => { });
            }
        }

        void UpdateLastUpdatedDate()
        {
            dtLastUpdate = DateTime.Now;
        }

        /// <summary>
        /// N/W Error , Exception 
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Exception event arguments.</param>
        void JobManager_OnException(object sender, ExceptionEventArgs<Exception> e)
        {
            Log.LogDebug(this,$"SET: JobManager_OnException - DownloadServerJobInternal: {currentInProgressJob}");
            // Released first so the blocked download thread does not hang, whatever kind of
            // exception this is.
            waitHandle.Set();

            //Handle exceptions.
            if (e.InnerException != null)
            {
                var persistantException = e.InnerException as ServerPersistencyException;
                if (persistantException != null)
                {
                    Log.LogError(this, persistantException);
                    // Only persistency and version-mismatch errors are recorded and reported; all
                    // others only release the wait.
                    var exceptionResult = new TestFlowDownloadException(persistantException.Message, ErrorResponseCodes.DownloadFailed);
                    // Recorded errors make the sync wait skip for this job.
                    this.exceptions.Add(exceptionResult);
                    OnError(sender, new ExceptionEventArgs<TestFlowDownloadException>(exceptionResult));
                    return;
                }
            }

            if (e.InnerException != null)
            {
                var incompatibleVersionException = e.InnerException as InCompatibleVersionException;
                if (incompatibleVersionException != null)
                {
                    Log.LogError(this, incompatibleVersionException);
                    var exceptionResult = new TestFlowDownloadException(incompatibleVersionException.Message, ErrorResponseCodes.DownloadFailedInCompatibleJob);
                    this.exceptions.Add(exceptionResult);
                    OnError(sender, new ExceptionEventArgs<TestFlowDownloadException>(exceptionResult));
                }
            }
        }

        void JobManager_OnJobComplete(object sender, JobDownloadCompletedEventArgs e)
        {
            Log.LogDebug(this,$"SET waitHandle : JobManager_OnJobComplete - DownloadServerJobInternal: {currentInProgressJob}");
            // release the waithandle to return the calling thread.
            waitHandle.Set();

            // issue an event to the interested parties, that the episode is downloaded.
            OnServerJobsDownloadCompleted(this, new EventArgs<bool>(isJobSynced));
        }

        /// <summary>
        /// Raise On Error Event 
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Exception event arguments.</param>
        void OnError(object sender,ExceptionEventArgs<TestFlowDownloadException> e)
        {
            // report back the error encountered during the job download.
            JobDownloadErrorEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// Raise completed Event  
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Arguments.</param>
        void OnServerJobsDownloadCompleted(object sender, EventArgs<bool> e)
        {
            ServerJobDownloadAsyncCompleted?.Invoke(sender, e);
        }

        void OnJobSyncStarted()
        {
            JobSyncStarted?.Invoke(this, new EventArgs());
        }
    }
}
