/*
 * Runs a background thread that repeatedly asks the synchronization resolver how each job differs
 * between device and server, and acts on each answer. Jobs to create or sync get a job manager set
 * to down-up mirroring, remote deletions go straight to JobManager.DeleteJob, and local deletions
 * are queued in JobDeletionRequests until confirmed over time. Each online cycle advances a
 * counter that JobManagerContext uses to release managers that went idle or reached an error
 * state. Going offline cancels the current cycle's token; Dispose stops the thread and releases
 * every manager.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.JobManager.Definitions.EventArguments;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.Diagnostics;
using System.ComponentModel;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    /// <summary>
    /// Pairs a job manager with the last sync cycle in which the worker used it, so that idle or
    /// failed managers can be found and released.
    /// </summary>
    class JobManagerContext
    {
        /// <summary>
        /// Any one of these state flags makes ShouldAbort return true, whatever the cycle count.
        /// </summary>
        private const SynchroState abortConditions = SynchroState.FatalError |
            SynchroState.UserAuthenticationFailed |
            SynchroState.InconsistentTestData |
            SynchroState.DatabaseIntegrityError;

        private const int idlingRemovalThreshold = 5;

        public JobManagerContext(IJobManager jobManager)
        {
            JobManager = jobManager;
        }
        internal IJobManager JobManager { get; private set; }
        internal int SyncCycle { get; set; }
        /// <summary>
        /// Example: a context last stamped at cycle 3 is kept through cycle 8, because 3 &lt; 3 is
        /// false. It is released from cycle 9 on, because 3 &lt; 4, so a manager survives five
        /// untouched cycles.
        /// </summary>
        internal bool ShouldAbort(int currentSyncCycle)
        {
            // Abort due to error
            if ((JobManager.SynchroState & abortConditions) != 0)
                return true;
            // Abort due to unused (idling) job manager
            return SyncCycle < (currentSyncCycle - idlingRemovalThreshold);
        }
    }

    public class JobDownloadUploadService : IDisposable
    {
        private const int OfflineCycleDelay = 250; // Delay for next sync cycle when offline
        private const int MaxConcurrentJobManagers = 3; // Maximum number of JobManager instances allowed at any time
        private readonly SynchronizationService _syncService;
        private readonly ResultFileUploadProgressService resultFileUploadProgressService;
        private readonly SynchronizationResolver syncResolver;
        private readonly IUserAuthentication userAuthentication;
        private readonly JobDeletionRequests jobDeletionRequests;

        //==========================================

        private readonly object syncRoot = new object();
        private bool _disposed;
        private Thread workerThread;
        private CancellationTokenSource mainCancellationTokenSource;
        /// <summary>
        /// Per-cycle token handed to the resolver. ConnectivityChanged cancels it and
        /// GetValidSyncCancelToken replaces it; both do so under syncRoot.
        /// </summary>
        private CancellationTokenSource syncCancellationTokenSource;
        /// <summary>
        /// Incremented only on online cycles; every JobManagerContext.SyncCycle is compared against
        /// it.
        /// </summary>
        private int _currentSyncCycle;
        private string userID;

        // JobManager contexts management
        private Dictionary<Guid, JobManagerContext> activeJobManagers = new Dictionary<Guid, JobManagerContext>();

        // Logging
        private LogBuilder logBuilder = new LogBuilder("{0} {1} {2} {3}/{4} {5}/{6} {7}",
            new LogField("Job_"), new LogField("JobId_"), new LogField("Status_"), new LogField("_LJO"), new LogField("_SJO"), new LogField("_LTO"), new LogField("_STO"), new LogField("JM_"));

        //==========================================

        public JobDownloadUploadService(SynchronizationService synchronizationService,
            ResultFileUploadProgressService resultFileUploadProgressService, SynchronizationResolver syncResolver, IUserAuthentication userAuthentication)
        {
            // The constructor fails before subscribing or starting the thread when the current
            // login has no user id.
            userID = userAuthentication.CurrentLoginUser.UserId;
            if (string.IsNullOrEmpty(userID))
                throw new ArgumentNullException("userID");

            this.userAuthentication = userAuthentication;
            _syncService = synchronizationService;
            this.resultFileUploadProgressService = resultFileUploadProgressService;
            // The 10 is the confirmation delay in seconds for which a local deletion must keep
            // being requested; see JobDeletionRequests.
            jobDeletionRequests = new JobDeletionRequests(10);
            this.syncResolver = syncResolver;
            _syncService.PropertyChanged += ConnectivityChanged;
            _syncService.ResetLastSyncedDateTime(); // to be sure lastSyncedDateTime is UTCNow
            // The thread starts last, after the handler is attached and the last-synced time is
            // reset, so the first cycle sees a fully set-up service.
            StartSyncThread();
        }

        //==========================================
        #region Sync thread

        private void StartSyncThread()
        {
            Log.LogDebug(this, "Start worker thread");
            mainCancellationTokenSource = new CancellationTokenSource();
            // A dedicated, named thread; Dispose joins it through this field.
            workerThread = new Thread(SyncWorkerThread);
            workerThread.Name = "JobDownloadUploadService";
            workerThread.Start();
        }

        /// <summary>
        /// Writes one row per sync model, then flushes all rows as separate debug lines. A stalled
        /// state replaces the operation text, and the manager state column is filled only for jobs
        /// with an active manager.
        /// </summary>
        private void LogSyncState(IEnumerable<SyncModel> syncModels)
        {
            foreach (var syncModel in syncModels)
            {
                var syncState = syncModel.SyncState;
                var operation = "-";
                var jmState = "-";

                if (syncState.Stalled)
                    operation = "Stalled";
                else switch (syncModel.Operation)
                    {
                        case SyncOperation.None: operation = "Synced"; break;
                        case SyncOperation.CreateLocal: operation = "Create local"; break;
                        case SyncOperation.CreateRemote: operation = "Create remote"; break;
                        case SyncOperation.Sync: operation = "Syncing"; break;
                        case SyncOperation.DeleteLocal: operation = "Delete local"; break;
                        case SyncOperation.DeleteRemote: operation = "Delete remote"; break;
                        default: operation = "??"; break;
                    }

                if (!string.IsNullOrEmpty(syncModel.Hint))
                    operation += $" ({syncModel.Hint})";

                if (activeJobManagers.ContainsKey(syncModel.JobId))
                    jmState = activeJobManagers[syncModel.JobId].JobManager.SynchroState.ToString();

                logBuilder.Add(syncModel.JobName, syncModel.JobId, operation,
                    syncState.LocalJobOffset, syncState.ServerJobOffset,
                    syncState.LocalTestOffset, syncState.ServerTestOffset, jmState);
            }

            logBuilder.Flush(line => Log.LogDebug(this, line));
        }

        private void SyncWorkerThread()
        {
            try
            {
                // Credentials are set once, before the first cycle.
                syncResolver.SetCredentials(userAuthentication);
                var cancelToken = mainCancellationTokenSource.Token;
                Log.LogDebug(this, "worker thread STARTED ******");
                var firstSyncCycle = true;

                while (!cancelToken.IsCancellationRequested)
                {
                    try
                    {
                        // Update runs on every iteration, online or not.
                        syncResolver.Update();
                        // Sync logic
                        if (_syncService.Online)
                        {
                            // Taken fresh each online cycle, so a token cancelled by an earlier
                            // offline transition is not reused.
                            var syncCancelToken = GetValidSyncCancelToken();
                            // Get sync models
                            Log.LogDebug(this, "New Sync cycle...");

                            _currentSyncCycle++;
                            var numChanges = 0;
                            var syncModels = syncResolver.Resolve(syncCancelToken);
                            LogSyncState(syncModels);
                            // Each model maps to at most one action; SyncOperation.None and
                            // unlisted values are only counted and logged.
                            foreach (SyncModel syncModel in syncModels)
                            {
                                Guid jobId = syncModel.JobId;
                                SyncOperation operation = syncModel.Operation;
                                if (operation != SyncOperation.None)
                                    numChanges++;
                                switch (operation)
                                {
                                    case SyncOperation.CreateLocal:
                                    case SyncOperation.CreateRemote:
                                    case SyncOperation.Sync:
                                        Synchronize(jobId);
                                        break;
                                    case SyncOperation.DeleteRemote:
                                        JobManager.DeleteJob(jobId);
                                        break;
                                    case SyncOperation.DeleteLocal:
                                        jobDeletionRequests.RequestDeletion(jobId);
                                        break;
                                }
                            }
                            // Release and deletion processing run once per online cycle, after all
                            // models are handled. Managers stamped in this cycle are therefore
                            // never released by the idle rule, only by an abort state.
                            ReleaseJobManagers(releaseAll: false);
                            jobDeletionRequests.Process();

                            // control the number of cycles skipping
                            if (numChanges > 0)
                                firstSyncCycle = true;
                            else if (firstSyncCycle && _currentSyncCycle > 10)  // number of initial cycles which are required to finnish initialization
                            {
                                // Example: the first quiet cycle after cycle 10 clears the flag
                                // and stamps the last-synced time once. Later quiet cycles stamp
                                // nothing until a cycle with changes sets the flag again.
                                firstSyncCycle = false;
                                _syncService.SetLastSyncedDateTime();
                            }
                        }
                        else
                        {
                            // wait before the next sync cycle
                            cancelToken.WaitHandle.WaitOne(OfflineCycleDelay);
                        }
                    }
                    catch (WebException ex)
                    {
                        // A web failure refreshes the online status and waits one second, ending
                        // early on cancellation. It is logged only if the service still counts as
                        // online afterwards, so failures from losing the connection stay silent.
                        _syncService.RefreshOnlineStatus();
                        cancelToken.WaitHandle.WaitOne(1000);
                        if (_syncService.Online)
                        {
                            Log.LogException(this, ex);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Other failures end only the current cycle; the loop continues with the
                        // next one.
                        if (Debugger.IsAttached) Debugger.Break();
                        Log.LogError(this, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only when code outside the per-cycle try fails, such as SetCredentials,
                // and this ends the thread.
                Log.LogError(this, ex);
            }
            finally
            {
                Log.LogDebug(this, "Worker thread ENDED ******");
            }
        }

        /// <summary>
        /// Makes sure a tracked manager exists for the job and that mirroring is on. It then stamps
        /// the context with the current cycle, which keeps the manager from being released as idle.
        /// </summary>
        private void Synchronize(Guid jobId)
        {
            if (!activeJobManagers.ContainsKey(jobId))
            {
                // The JobManager is already created, no matter its synchronization state
                if (JobManager.Exists(jobId))
                {
                    // Simply adding the new instance, need to use 'For' in order to initialize it
                    Log.LogDebug(this, string.Format("Adding JobManager for job {0}", jobId));
                    var jm = JobManager.For(jobId);
                    jm.SynchroActive = true;
                    jm.JobResultFileUploadProgressEvent += JmOnJobResultFileUploadProgress;
                    activeJobManagers[jobId] = new JobManagerContext(jm);
                }
                // If JobManager is not active, check the max number of instances
                else if (activeJobManagers.Count < MaxConcurrentJobManagers)
                {
                    // When three managers are already tracked, none is created and the job is not
                    // synchronized in this cycle. Managers that already exist are attached without
                    // checking this limit, so the count can exceed three.
                    Log.LogDebug(this, string.Format("Creating JobManager for job {0}", jobId));
                    // Create the new JobManager
                    var jm = JobManager.For(jobId);
                    jm.SynchroActive = true;
                    jm.JobResultFileUploadProgressEvent += JmOnJobResultFileUploadProgress;
                    activeJobManagers[jobId] = new JobManagerContext(jm);
                }
            }
            // Start synchronization if it has not started yet
            if (activeJobManagers.ContainsKey(jobId))
            {
                var jmContext = activeJobManagers[jobId];
                var jm = jmContext.JobManager;
                // The level is only raised from None, so a level already set is kept.
                if (jm.SynchroActive && jm.SynchroLevel == SynchroLevel.None)
                    jm.SynchroLevel = SynchroLevel.DownUpMirror;
                jmContext.SyncCycle = _currentSyncCycle;
            }
        }

        private void JmOnJobResultFileUploadProgress(object sender, JobResultFileUploadProgressEventArgs e)
        {
            // Only the latest progress report from any job is kept.
            resultFileUploadProgressService.UploadProgressData = e;
        }

        private void ReleaseJobManagers(bool releaseAll)
        {
            // Keys are copied to an array first because entries are removed inside the loop.
            var jobIdsToRelease = releaseAll
                ? activeJobManagers.Keys.ToArray()
                : activeJobManagers.Where(x => x.Value.ShouldAbort(_currentSyncCycle)).Select(x => x.Key).ToArray();
            foreach (var jobid in jobIdsToRelease)
            {
                Log.LogDebug(this, $"Releasing JobManager for job {jobid}");
                // The handler is removed before Release, so the released manager no longer reports
                // upload progress here.
                activeJobManagers.First(x => x.Key == jobid).Value.JobManager.JobResultFileUploadProgressEvent -= JmOnJobResultFileUploadProgress;
                JobManager.Release(jobid);
                activeJobManagers.Remove(jobid);
            }

            if (releaseAll)
                JobManager.Release(); // release all instances at the metalayer, with no regards on client responsibility
        }

        private CancellationToken GetValidSyncCancelToken()
        {
            // Shares syncRoot with ConnectivityChanged, so a cancel cannot run while the source is
            // being replaced.
            lock (syncRoot)
            {
                if (syncCancellationTokenSource != null)
                {
                    if (syncCancellationTokenSource.IsCancellationRequested)
                    {
                        syncCancellationTokenSource.Dispose();
                        syncCancellationTokenSource = null;
                    }
                }
                if (syncCancellationTokenSource == null)
                {
                    syncCancellationTokenSource = new CancellationTokenSource();
                }
                return syncCancellationTokenSource.Token;
            }
        }

        private void ConnectivityChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a switch to offline acts here; after reconnecting, the worker's next cycle gets
            // a new token from GetValidSyncCancelToken.
            if (e.PropertyName == SynchronizationService.PropertyOnline)
            {
                lock (syncRoot)
                    if (!_syncService.Online && syncCancellationTokenSource != null)
                    {
                        Log.LogDebug(this, "Offline: cancelling operations");
                        syncCancellationTokenSource.Cancel();
                    }
            }
        }
        #endregion

        //==========================================
        #region IDisposable

        public void Dispose()
        {
            // Guarded by _disposed so that repeated calls do nothing.
            if (!_disposed)
            {
                _syncService.PropertyChanged -= ConnectivityChanged;
                if (workerThread != null)
                {
                    // Both tokens are cancelled so the loop exits and work in the current cycle
                    // stops. The thread then gets two seconds to finish before Abort is called.
                    mainCancellationTokenSource.Cancel();
                    if (syncCancellationTokenSource != null)
                        syncCancellationTokenSource.Cancel();

                    if (!workerThread.Join(2000))
                        workerThread.Abort();
                    workerThread = null;

                    mainCancellationTokenSource.Dispose();
                    if (syncCancellationTokenSource != null)
                        syncCancellationTokenSource.Dispose();

                    // Runs only after the thread has ended or been aborted, so the worker is no
                    // longer changing the dictionary while it is emptied.
                    ReleaseJobManagers(releaseAll: true);
                }
                _disposed = true;
            }
        }

        #endregion
    }
}
