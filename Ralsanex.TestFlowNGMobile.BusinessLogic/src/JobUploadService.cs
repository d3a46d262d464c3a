/*
 * Pushes locally stored jobs toward the server. UploadJobs reads the local job list and deletes
 * jobs flagged as deleted through JobManager. Then, while the SynchronizationService reports
 * online, it downloads the server's job summaries and hands each remaining local job, together
 * with that list, to the uploader. The uploader is created in the constructor, and its error and
 * completion events are routed back here: errors are forwarded through UploadException only while
 * online, and completions refresh the last-synced time. Dispose detaches those handlers before
 * disposing both collaborators.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.TFSCommunication;
using Ralsanex.TestFlow.Utility.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    public sealed class JobUploadService : IDisposable
    {
        /// <summary>
        /// Once passed in, this is also handed to the uploader, and it is disposed in Dispose along
        /// with the uploader.
        /// </summary>
        private IServerJobSummaryDownloader jobSummaryDownloader;
        private IServerJobUploader serverJobUploader;
        private readonly SynchronizationService _synchronizationService;

        public event EventHandler<ExceptionEventArgs<TestFlowUploadException>> UploadException;

        public JobUploadService(SynchronizationService synchronizationService, IServerJobSummaryDownloader serverJobSummaryDownloader)
        {
            this._synchronizationService = synchronizationService;
            this.jobSummaryDownloader = serverJobSummaryDownloader;
            this.serverJobUploader = ServerJobUploader.CreateServerJobUploader();
            this.serverJobUploader.JobSummaryDownloader = this.jobSummaryDownloader;
            // Both subscriptions are removed in Dispose before the uploader is disposed.
            this.serverJobUploader.JobUploadErrorEvent += this.OnUploadException;
            this.serverJobUploader.JobUploadComplete += this.OnCommunicationInProgress;
        }

        public void UploadJobs(string accessToken)
        {
            try
            {
                List<IJobSummary> localJobSummaries = JobManager.GetLocalJobList().ToList();
                // An empty local list ends the run before any deletion or server call.
                if (localJobSummaries == null || localJobSummaries.Any() == false)
                {
                    return;
                }
                IJobSummary[] deletedJobs = localJobSummaries.Where(summary => summary.IsDeleted).ToArray();
                if (deletedJobs.Any())
                {
                    this.DeleteJobOnServer(deletedJobs);
                }
                // Jobs flagged as deleted are filtered out so they are not uploaded after being
                // removed.
                localJobSummaries = localJobSummaries.Where(summary => summary.IsDeleted == false).ToList();
                this.UploadJobToServer(localJobSummaries, accessToken);
            }
            catch (Exception e)
            {
                Ralsanex.Mvvm.Log.LogError(this, e);
            }
        }

        private void DeleteJobOnServer(IJobSummary[] deletedJobs)
        {
            foreach (IJobSummary jobSummary in deletedJobs)
            {
                Ralsanex.Mvvm.Log.LogDebug(this, "DeleteJobOnServer: " + jobSummary.JobId);
                JobManager.DeleteJob(jobSummary.JobId);
            }
        }

        private void UploadJobToServer(IEnumerable<IJobSummary> localJobSummaries, string accessToken)
        {
            if (!_synchronizationService.Online)
            {
                Ralsanex.Mvvm.Log.LogDebug(this, "UploadJobToServer: Can not proceed to upload");
                return;
            }
            // UploadJobs passes a List, which already implements IList, so the cast succeeds and
            // no second copy is made.
            IList<IJobSummary> localSummaries = localJobSummaries as IList<IJobSummary> ?? localJobSummaries.ToList();
            JobListFilterOptions jobListFilterOptions = new JobListFilterOptions
            {
                ShowUnassignedOperatorA = true, ShowUnassignedOperatorB = true
            };
            List<TestFlow.TFSCommunication.JobSummary> serverSummaryList = new List<TestFlow.TFSCommunication.JobSummary>();
            try
            {
                // The server list is fetched even when every local job was filtered out as
                // deleted, and the same list is passed to every upload call below.
                serverSummaryList = jobSummaryDownloader.GetServerJobSummaryList("All", jobListFilterOptions, accessToken).ToList();
                // A successful download counts as a sync, and OnCommunicationInProgress then sets
                // the same timestamp again.
                _synchronizationService.SetLastSyncedDateTime();
                OnCommunicationInProgress(this, new EventArgs<bool>(true));

            }
            catch (WebException webException)
            {
                // A socket-level failure is only logged and ends the run without raising
                // UploadException.
                if (webException.GetBaseException() is SocketException)
                {
                    Ralsanex.Mvvm.Log.LogDebug(this, webException);
                    return;
                }
                TestFlowUploadException tfsException = new TestFlowUploadException(webException.ToString(), ErrorResponseCodes.UnreachableServer);
                OnUploadException(this, new ExceptionEventArgs<TestFlowUploadException>(tfsException));

                return;
            }
            catch (Exception exception)
            {
                // Any other failure is reported with the same UnreachableServer code as a
                // non-socket WebException.
                TestFlowUploadException tfsException = new TestFlowUploadException(exception.ToString(), ErrorResponseCodes.UnreachableServer);
                OnUploadException(this, new ExceptionEventArgs<TestFlowUploadException>(tfsException));

                return;
            }

            foreach (IJobSummary localJob in localSummaries)
            {
                // Connectivity is checked again before each job, so going offline mid-loop stops
                // the remaining uploads.
                if (!_synchronizationService.Online)
                {
                    Ralsanex.Mvvm.Log.LogDebug(this, "UploadJobToServer: Can not proceed to upload iteration");
                    return;
                }
                serverJobUploader.UploadJobToServer(localJob, serverSummaryList, jobListFilterOptions, accessToken, true);
            }
        }

        /// <summary>
        /// Shared sink for errors raised here and by the uploader; errors arriving while offline
        /// are dropped, so listeners only see failures that occur while online.
        /// </summary>
        private void OnUploadException(object sender, ExceptionEventArgs<TestFlowUploadException> e)
        {
            if (!_synchronizationService.Online)
            {
                return;
            }
            UploadException?.Invoke(sender, e);
        }

        /// <summary>
        /// Ignores its arguments, so every completion event just refreshes the last-synced time.
        /// </summary>
        private void OnCommunicationInProgress(object sender, EventArgs<bool> e)
        {
            _synchronizationService.SetLastSyncedDateTime();
        }

        public void Dispose()
        {
            Log.LogDebug(this, "Dispose");
            // Each field is set to null after disposal, so a second Dispose call does nothing.
            if (this.jobSummaryDownloader != null)
            {
                this.jobSummaryDownloader.Dispose();
                this.jobSummaryDownloader = null;
            }
            if (this.serverJobUploader != null)
            {
                this.serverJobUploader.JobUploadErrorEvent -= this.OnUploadException;
                this.serverJobUploader.JobUploadComplete -= this.OnCommunicationInProgress;
                this.serverJobUploader.Dispose();
                this.serverJobUploader = null;
            }
        }
    }
}
