/*
 * Keeps a per-job view of local summaries for the signed-in operator and plans a sync operation
 * for each local and server job. Update reloads the local job list, rebuilds extendedJobSummaries
 * by job id, marks each entry visible or not with the operator filter, refreshes the syncing flags
 * of visible entries and hands the visible ones to jobList. Resolve downloads every server
 * summary, narrows it to Active and Template jobs meant for this user, compares that list with the
 * one from the previous run, and fills syncModels with one SyncModel per job id. SetCredentials
 * has to come before Update or Resolve, since both read userAuthentication.
 */
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.TFSCommunication;
using Ralsanex.TestFlow.Utility.Domain;
using Ralsanex.TestFlow.Utility;
using Ralsanex.Mvvm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    /// <summary>
    /// Keeps local job summaries filtered for the signed-in operator and decides a sync operation
    /// for each local and server job.
    /// </summary>
    public class SynchronizationResolver : IDisposable
    {
        IUserPreferences userPreferences;
        /// <summary>
        /// Receives only the visible entries, each time either Update overload runs.
        /// </summary>
        private readonly JobModelList jobList;
        private ITFSCommunicationOptions tfsCommunicationOptions;
        private bool disposed;

        /// <summary>
        /// Holds the list from the most recent Update; Resolve reuses it without re-reading, so
        /// local changes made after that Update are not seen.
        /// </summary>
        private IEnumerable<IJobSummary> allLocalJobs;

        /// <summary>
        /// Resolve compares these with != and so matches case, while FilterServerJobs compares
        /// ignoring case.
        /// </summary>
        private static readonly string ActiveCategory = JobCategory.Active.ToString();
        private static readonly string TemplateCategory = JobCategory.Template.ToString();

        /// <summary>
        /// Emptied at the start of each Resolve, so SyncModels only ever shows the latest run's
        /// plan.
        /// </summary>
        private Dictionary<Guid, SyncModel> syncModels = new Dictionary<Guid, SyncModel>();
        /// <summary>
        /// Lives across Update calls, so Visible and the syncing flags stay on the same objects
        /// instead of being recreated each refresh.
        /// </summary>
        private readonly Dictionary<Guid, ExtendedJobSummary> extendedJobSummaries = new Dictionary<Guid, ExtendedJobSummary>();
        private IUserAuthentication userAuthentication;
        /// <summary>
        /// Starts empty, so the first Resolve schedules no resync from the previous-run comparison.
        /// </summary>
        private List<TestFlow.TFSCommunication.JobSummary> _previousActiveServerJobsList = new List<TestFlow.TFSCommunication.JobSummary>();

        public SynchronizationResolver(IUserPreferences userPreferences, JobModelList jobList, ITFSCommunicationOptions tfsCommunicationOptions)
        {
            this.userPreferences = userPreferences;
            this.jobList = jobList;
            this.tfsCommunicationOptions = tfsCommunicationOptions;
        }

        /// <summary>
        /// Only records the flag; no resources are released and a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.disposed == false)
            {
                this.disposed = true;
            }
        }

        /// <summary>
        /// Update, Resolve and the filters all dereference userAuthentication.CurrentLoginUser, so
        /// this must be called first.
        /// </summary>
        internal void SetCredentials(IUserAuthentication userAuthentication)
        {
            this.userAuthentication = userAuthentication;
        }

        /// <summary>
        /// Refreshes the syncing flags of the job currently held by jobManager, creating an entry
        /// if none exists, then republishes the visible list without reloading local jobs.
        /// </summary>
        internal void Update(IJobManager jobManager)
        {
            IJob job = jobManager.Job;
            if (job != null)
            {
                UpdateSyncState(this.GetJobModelData(job.ObjectUniqueIdentifier), jobManager.SynchroState);
            }
            // Only visible jobs reach the list, so filtered or deleted jobs never show.
            this.jobList.Update(this.extendedJobSummaries.Values.Where(jmd => jmd.Visible).ToList());
        }

        /// <summary>
        /// Each flag is tested on its own, so a state carrying both SyncUp and SyncDown sets both
        /// properties true.
        /// </summary>
        private static void UpdateSyncState(ExtendedJobSummary jmData, SynchroState synchroState)
        {
            jmData.SyncingUp = (synchroState & SynchroState.SyncUp) != 0;
            jmData.SyncingDown = (synchroState & SynchroState.SyncDown) != 0;
        }

        /// <summary>
        /// Full refresh: reload local jobs, drop entries gone from disk, recompute visibility and
        /// the flags, then publish.
        /// </summary>
        internal void Update()
        {
            this.allLocalJobs = JobManager.GetLocalJobList();
            foreach (var jmData in this.extendedJobSummaries.Values)
            {
                // Clearing every summary first lets the next loop mark which entries still exist
                // locally; those left null are dropped below.
                jmData.jobSummary = null;
            }
            foreach (IJobSummary jobSummary in this.allLocalJobs)
            {
                // GetJobModelData creates entries for jobs seen for the first time, so new local
                // jobs join the dictionary here.
                this.GetJobModelData(jobSummary.JobId).jobSummary = jobSummary;
            }
            // The keys are copied with ToArray first, because removing from a Dictionary while
            // enumerating it would throw.
            foreach (Guid x in this.extendedJobSummaries.Where(k => k.Value.jobSummary == null).Select(x => x.Key).ToArray())
            {
                this.extendedJobSummaries.Remove(x);
            }
            // Must run after stale entries are removed, since filtering reads jobSummary and would
            // fail on null.
            this.FilterLocalJobs(this.extendedJobSummaries);
            foreach (var jmData in this.extendedJobSummaries.Values)
            {
                if (jmData.Visible)
                {
                    // Hidden entries keep whatever syncing flags they last had.
                    UpdateSyncState(jmData, JobManager.GetSynchroState(jmData.JobId));
                }
            }
            this.jobList.Update(this.extendedJobSummaries.Values.Where(js => js.Visible).ToList());
        }

        /// <summary>
        /// Lazily creates and stores an entry, so repeated calls for one id return the same object.
        /// </summary>
        private ExtendedJobSummary GetJobModelData(Guid jobId)
        {
            if (!this.extendedJobSummaries.ContainsKey(jobId))
            {
                this.extendedJobSummaries[jobId] = new ExtendedJobSummary(jobId);
            }
            return this.extendedJobSummaries[jobId];
        }

        /// <summary>
        /// Resolve needs Update to have run first, because it reads allLocalJobs, which only Update
        /// sets.
        /// </summary>
        internal IEnumerable<SyncModel> Resolve(CancellationToken cancellationToken)
        {
            this.syncModels.Clear();
            // A download failure is not caught here and propagates to the caller; the token is
            // passed on to the download operation.
            List<TestFlow.TFSCommunication.JobSummary> allServerJobs = this.GetAllJobSummaries(cancellationToken);
            List<TestFlow.TFSCommunication.JobSummary> currentActiveServerJobsList = this.FilterServerJobs(allServerJobs);

            //Reset local changes from previously accessable and now inaccessable jobs
            foreach (TestFlow.TFSCommunication.JobSummary previousJobSummary in this._previousActiveServerJobsList)
            {
                // A job active on the last run but no longer visible to this user is resynced if
                // it exists locally.
                if (currentActiveServerJobsList.FirstOrDefault(x => x.jobId == previousJobSummary.jobId) == null)
                {
                    // new Guid throws FormatException if the server id is not a valid GUID string.
                    Guid serverJobId = new Guid(previousJobSummary.jobId);
                    if (this.allLocalJobs.FirstOrDefault(summary => summary.JobId == serverJobId) != null)
                    {
                        // Dictionary.Add throws if the same job id appears twice in the previous
                        // list.
                        this.syncModels.Add(serverJobId, new SyncModel { JobId = serverJobId, JobName = previousJobSummary.job, Operation = SyncOperation.Sync, SyncState = GetJobSyncState(serverJobId) });
                    }
                }
            }
            // Stored only after the comparison so the next call compares against this run.
            this._previousActiveServerJobsList = currentActiveServerJobsList;

            // Server pass: a model for every filtered server job, with an operation set only where
            // a local copy is missing or out of date.
            foreach (TestFlow.TFSCommunication.JobSummary serverJobSummary in currentActiveServerJobsList)
            {
                Guid serverJobId = new Guid(serverJobSummary.jobId);
                // Linear search of the local list for each server job.
                IJobSummary localJobSummary = this.allLocalJobs.FirstOrDefault(summary => summary.JobId == serverJobId);
                JobSyncState syncState = GetJobSyncState(serverJobId);
                // The server offsets are stored on the sync state before IsUpdateAvailable reads
                // it below.
                syncState.SetServerOffsets(serverJobSummary.jobOffset, serverJobSummary.testOffset);
                SyncModel model = new SyncModel
                {
                    JobId = serverJobId,
                    JobName = serverJobSummary.job,
                    SyncState = syncState,
                    Operation = SyncOperation.None,
                    Hint = string.Empty
                };
                // Server jobs are added before the local pass, which then reuses the same model
                // for a matching local job.
                this.syncModels.Add(serverJobId, model);
                if (localJobSummary == null)
                {
                    // A job on the server with no local copy is downloaded; the local pass cannot
                    // override it because it only visits local jobs.
                    model.Operation = SyncOperation.CreateLocal;
                    continue;
                }
                // Deleted local copies are left to the local pass, which turns them into
                // DeleteRemote.
                if (!localJobSummary.IsDeleted && (!localJobSummary.IsSynced || IsUpdateAvailable(syncState)))
                {
                    model.Operation = SyncOperation.Sync;
                    // Example: a synced local copy with JobUpdatesAvailable true gets Sync with
                    // "update available"; an unsynced copy gets Sync with "Local dirty" whatever
                    // the server state.
                    if (localJobSummary.IsSynced)
                    {
                        model.Hint = "update available";
                    }
                    else
                    {
                        model.Hint = "Local dirty";
                    }
                }
            }

            // Local pass: rules here overwrite the Operation set in the server pass for the same
            // job id.
            if (this.allLocalJobs != null && this.allLocalJobs.Any())
            {
                foreach (IJobSummary localJob in this.allLocalJobs)
                {
                    Guid localJobId = localJob.JobId;
                    // Local jobs not in the filtered server list get a fresh model whose Operation
                    // stays at its default unless a rule below sets it.
                    if (!this.syncModels.ContainsKey(localJobId))
                    {
                        this.syncModels[localJobId] = new SyncModel
                        {
                            JobId = localJobId,
                            JobName = localJob.JobName,
                            SyncState = GetJobSyncState(localJobId)
                        };
                    }
                    SyncModel localSyncModel = this.syncModels[localJobId];
                    // Searches all server jobs, not only the filtered ones, so a job hidden from
                    // this user still counts as present on the server.
                    TestFlow.TFSCommunication.JobSummary monitorJobSummary = allServerJobs.FirstOrDefault(x => new Guid(x.jobId) == localJob.JobId);
                    if (localJob.IsDeleted)
                    {
                        // Example: deleted locally and still listed on the server gives
                        // DeleteRemote; deleted locally and missing on the server gives
                        // DeleteLocal.
                        localSyncModel.Operation = monitorJobSummary != null ? SyncOperation.DeleteRemote : SyncOperation.DeleteLocal;
                        continue;
                    }
                    if (monitorJobSummary == null)
                    {
                        // Local-type jobs missing on the server are removed once synced, otherwise
                        // synced first.
                        if (localJob.JobType == JobType.Local)
                        {
                            if (localJob.IsSynced)
                            {
                                localSyncModel.Operation = SyncOperation.DeleteLocal;
                            }
                            else
                            {
                                localSyncModel.Operation = SyncOperation.Sync;
                                localSyncModel.Hint = "prior to deletion";
                            }
                            continue;
                        }
                        // A Shared job that is synced but missing on the server keeps its existing
                        // Operation.
                        if (localJob.JobType == JobType.Shared && !localJob.IsSynced)
                        {
                            localSyncModel.Operation = SyncOperation.CreateRemote;
                            localSyncModel.Hint = "added locally";
                        }
                        continue;
                    }
                    // Any server category other than Active or Template means the job has left the
                    // active list.
                    if (monitorJobSummary.category != ActiveCategory &&
                        monitorJobSummary.category != TemplateCategory)
                    {
                        // A synced job outside Active and Template is removed locally, since it
                        // holds no unsent changes.
                        if (localJob.IsSynced)
                        {
                            localSyncModel.Operation = SyncOperation.DeleteLocal;
                            localSyncModel.Hint = "category change";
                            continue;
                        }
                        // Only unsynced jobs reach here; an unsynced Completed job found on the
                        // server is synced, any other is synced before deletion.
                        if (localJob.JobCategory == JobCategory.Completed
                            && allServerJobs.Any(s => s.jobId == localJob.JobId.ToString()))
                        {
                            if (localJob.IsSynced)
                            {
                                localSyncModel.Operation = SyncOperation.DeleteLocal;
                                localSyncModel.Hint = "prior to deletion";
                            }
                            else
                            {
                                localSyncModel.Operation = SyncOperation.Sync;
                                localSyncModel.Hint = "Local dirty";
                            }
                            continue;
                        }
                        else
                        {
                            localSyncModel.Operation = SyncOperation.Sync;
                            localSyncModel.Hint = "prior to deletion";
                        }
                        continue;
                    }
                    // A job assigned to other operators is removed once synced, or synced first if
                    // it has local changes; templates are exempt.
                    string currentUser = userAuthentication.CurrentLoginUser.UserId;
                    // The same preference flags as FilterServerJobs, so jobs dropped there match
                    // the removal rule below.
                    bool emptyA = this.userPreferences.OperatorAUnAssignedJobs;
                    bool emptyB = this.userPreferences.OperatorBUnAssignedJobs;
                    // With the unassigned preference on, an empty operator slot keeps the job on
                    // this device.
                    if ((!emptyA || string.IsNullOrEmpty(monitorJobSummary.operatorA) == false) &&
                        (!emptyB || string.IsNullOrEmpty(monitorJobSummary.operatorB) == false) &&
                        currentUser.Equals(monitorJobSummary.operatorA, StringComparison.InvariantCultureIgnoreCase) == false &&
                        currentUser.Equals(monitorJobSummary.operatorB, StringComparison.InvariantCultureIgnoreCase) == false &&
                        !(monitorJobSummary.category == TemplateCategory))
                    {
                        // Example: user "u1", operators "u2" and "u3", both preferences off,
                        // category Active: a synced job gets DeleteLocal, an unsynced one gets
                        // Sync first.
                        if (localJob.IsSynced)
                        {
                            localSyncModel.Operation = SyncOperation.DeleteLocal;
                            localSyncModel.Hint = "prior to deletion";
                        }
                        else
                        {
                            localSyncModel.Operation = SyncOperation.Sync;
                            localSyncModel.Hint = "Local dirty";
                        }
                    }
                }
            }
            // This is a live view of the dictionary values, so the next Resolve, which clears it,
            // also empties what callers hold.
            return this.syncModels.Values;
        }

        internal IEnumerable<SyncModel> SyncModels => this.syncModels.Values;

        /// <summary>
        /// Sets Visible on each entry in place; entries must all have a non-null jobSummary.
        /// </summary>
        private void FilterLocalJobs(Dictionary<Guid, ExtendedJobSummary> allJobs)
        {
            // Local jobs match on operator name while server jobs match on user id.
            string currentUser = this.userAuthentication.CurrentLoginUser.GetOperatorName();
            // With a preference on, a job whose matching operator slot is empty stays visible to
            // everyone.
            bool emptyA = this.userPreferences.OperatorAUnAssignedJobs;
            bool emptyB = this.userPreferences.OperatorBUnAssignedJobs;
            foreach (ExtendedJobSummary jmData in allJobs.Values)
            {
                // The operator names are read as named properties from the job summary rather than
                // as typed members.
                string operatorA = Utility.GetDefaultPropertyValue(jmData.jobSummary, "Operator A");
                string operatorB = Utility.GetDefaultPropertyValue(jmData.jobSummary, "Operator B");
                // Example: a non-deleted job with operator A "Smith", operator B empty, emptyB on,
                // is visible to every user; with emptyB off only a user whose operator name equals
                // "Smith" in any case sees it.
                jmData.Visible = !jmData.jobSummary.IsDeleted
                                 && (jmData.jobSummary.JobCategory == JobCategory.Template
                                     || emptyA && string.IsNullOrEmpty(operatorA)
                                     || emptyB && string.IsNullOrEmpty(operatorB)
                                     || currentUser.Equals(operatorA, StringComparison.InvariantCultureIgnoreCase) == true
                                     || currentUser.Equals(operatorB, StringComparison.InvariantCultureIgnoreCase) == true);
            }
        }

        /// <summary>
        /// Same rule as the dictionary overload but returns a new list, and it does not exclude
        /// deleted jobs.
        /// </summary>
        private List<IJobSummary> FilterLocalJobs(IEnumerable<IJobSummary> allJobs)
        {
            string currentUser = this.userAuthentication.CurrentLoginUser.GetOperatorName();
            bool emptyA = this.userPreferences.OperatorAUnAssignedJobs;
            bool emptyB = this.userPreferences.OperatorBUnAssignedJobs;
            List<IJobSummary> filteredList = new List<IJobSummary>();
            foreach (IJobSummary localJob in allJobs)
            {
                string operatorA = Utility.GetDefaultPropertyValue(localJob, "Operator A");
                string operatorB = Utility.GetDefaultPropertyValue(localJob, "Operator B");
                if (localJob.JobCategory == JobCategory.Template
                    || emptyA && string.IsNullOrEmpty(operatorA)
                    || emptyB && string.IsNullOrEmpty(operatorB)
                    || currentUser.Equals(operatorA, StringComparison.InvariantCultureIgnoreCase) == true
                    || currentUser.Equals(operatorB, StringComparison.InvariantCultureIgnoreCase) == true)
                {
                    filteredList.Add(localJob);
                }
            }
            return filteredList;
        }

        private List<TestFlow.TFSCommunication.JobSummary> FilterServerJobs(IEnumerable<TestFlow.TFSCommunication.JobSummary> allJobs)
        {
            // Server jobs match on user id, unlike the local filters, which use the operator name.
            string userID = this.userAuthentication.CurrentLoginUser.UserId;
            bool emptyA = this.userPreferences.OperatorAUnAssignedJobs;
            bool emptyB = this.userPreferences.OperatorBUnAssignedJobs;
            // Templates pass whatever their operators; active jobs pass only when assigned to the
            // user or unassigned under the preferences.
            return allJobs.Where(s => (ActiveCategory.Equals(s.category, StringComparison.InvariantCultureIgnoreCase) 
                                       && ((emptyA && string.IsNullOrEmpty(s.operatorA))
                                           || (emptyB && string.IsNullOrEmpty(s.operatorB))
                                           || (userID.Equals(s.operatorA, StringComparison.InvariantCultureIgnoreCase)
                                               || userID.Equals(s.operatorB, StringComparison.InvariantCultureIgnoreCase))))
                                      || TemplateCategory.Equals(s.category, StringComparison.InvariantCultureIgnoreCase)).ToList();
        }

        /// <summary>
        /// Downloads every server job summary for the current session token.
        /// </summary>
        private List<TestFlow.TFSCommunication.JobSummary> GetAllJobSummaries(CancellationToken cancellationToken)
        {
            // Unassigned jobs are always requested so the local operator preferences can filter
            // them afterwards.
            TestFlow.TFSCommunication.JobListFilterOptions jobListFilterOptions = new TestFlow.TFSCommunication.JobListFilterOptions
            {
                ShowUnassignedOperatorA = true,
                ShowUnassignedOperatorB = true,
                CurrentUserId = this.userAuthentication.CurrentLoginUser.UserId
            };
            // The using block disposes the download operation once the result is read, including
            // when the call throws.
            using (ServerJobSummaryDownloadOperation downloadOperation =
                   new ServerJobSummaryDownloadOperation(this.tfsCommunicationOptions, cancellationToken))
            {
                // The list is taken from the nested response as is; a missing level would throw
                // NullReferenceException.
                return downloadOperation.DownloadJobSummaryList("All", jobListFilterOptions,
                    this.userAuthentication.ServerSessionToken).Data.Result.List;
            }
        }

        /// <summary>
        /// True when either job-level or test-level updates are flagged on the state.
        /// </summary>
        private bool IsUpdateAvailable(JobSyncState syncState)
        {
            return syncState.JobUpdatesAvailable || syncState.TestUpdatesAvailable;
        }

        /// <summary>
        /// Returns the stored sync state for the job, or a new one built from the job folder when
        /// none is stored.
        /// </summary>
        private static JobSyncState GetJobSyncState(Guid jobId)
        {
            // The folder path is used only when no stored sync state exists for the job.
            string jobFolderPath = Path.Combine(Utility.GetJobFolderPath(), jobId.ToString());
            // The cast throws InvalidCastException if the stored state is not a JobSyncState; a
            // null result passes the cast.
            JobSyncState syncState = (JobSyncState)JobManager.GetJobSyncState(jobId);
            if (syncState == null)
            {
                syncState = new JobSyncState(jobFolderPath, jobId);
            }
            return syncState;
        }
    }
}
