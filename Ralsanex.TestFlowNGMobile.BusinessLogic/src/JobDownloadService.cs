/*
 * Fetches the server's template and personalized job summaries, filtered by the user's
 * unassigned-operator preferences, then downloads each listed job in turn through a downloader
 * created in the constructor. Errors from the summary fetch, from each job download and from the
 * downloader's own error event all pass through OnDownloadException. That method drops them while
 * the synchronization service is offline; otherwise it adds the job name and raises
 * DownloadException. Downloader update and completion events, and each successful job, only
 * refresh the last-synced time. Dispose detaches the downloader events and disposes both
 * downloaders, including the summary downloader passed in.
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
using System.Threading;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    public class JobDownloadService : IDisposable
    {
        #region Fields
        /// <summary>
        /// Supplied by the constructor, but Dispose disposes it, so this class takes ownership of
        /// it.
        /// </summary>
        private IServerJobSummaryDownloader jobSummaryDownloader;
        private IServerJobDownloader serverJobDownloader;
        /// <summary>
        /// Only read, by OnDownloadException to attach job names; while it is null the name lookup
        /// is skipped and the exception is forwarded unchanged.
        /// </summary>
        private IEnumerable<IJobSummary> serverJobSummaries;
        private readonly SynchronizationService _synchronizationService;
        private readonly IUserPreferences _userPreferences;
        #endregion Fields

        #region Events
        /// <summary>
        /// Raised only while the synchronization service reports Online, so errors that occur
        /// offline reach no subscriber.
        /// </summary>
        public event EventHandler<ExceptionEventArgs<TestFlowDownloadException>> DownloadException;
        #endregion Events

        #region Constructor
        public JobDownloadService(SynchronizationService synchronizationService, IUserPreferences userPreferences, IServerJobSummaryDownloader serverJobSummaryDownloader)
        {
            Log.LogDebug(this, "Constructor");

            _synchronizationService = synchronizationService;
            _userPreferences = userPreferences;

            jobSummaryDownloader = serverJobSummaryDownloader;

            // The three handlers attached here are named methods so that Dispose can detach them
            // before disposing the downloader.
            serverJobDownloader = ServerJobDownLoader.CreateServerJobDownloader();
            serverJobDownloader.JobDownloadErrorEvent += ServerJobDownloaderJobDownloadErrorEvent;
            serverJobDownloader.JobUpdateEvent += ServerJobDownloaderJobUpdateEvent;
            serverJobDownloader.ServerJobDownloadAsyncCompleted += ServerJobDownloaderJobDownloadAsyncCompleted;
        }
        #endregion Constructor

        #region Methods

        /// <summary>
        /// Runs synchronously on the caller's thread: both summary lists are fetched first, then
        /// the jobs are downloaded one by one, and cancelToken is checked only between jobs.
        /// </summary>
        public void DownloadJobs(string accessToken, CancellationToken cancelToken)
        {
            var jobSummaryList = new List<JobSummary>();
            try
            {
                var jobListFilterOption = new JobListFilterOptions
                {
                    ShowUnassignedOperatorA = _userPreferences.OperatorAUnAssignedJobs,
                    ShowUnassignedOperatorB = _userPreferences.OperatorBUnAssignedJobs,
                };

                Log.LogDebug(this, "DownloadJobs: GetServerJobSummaryList");

                // Templates are collected before personalized jobs, with the same filter and
                // token, and the jobs are downloaded in that order.
                jobSummaryList.AddRange(jobSummaryDownloader.GetServerJobSummaryList(JobCategory.Template.ToString(),
                    jobListFilterOption, accessToken));

                jobSummaryList.AddRange(jobSummaryDownloader.GetServerJobSummaryList(JobCategory.Personalized.ToString(),
                    jobListFilterOption, accessToken));

                OnCommunicationInProgress(this, new EventArgs<bool>(true));
            }
            catch (WebException webException)
            {
                // A socket-level failure is only logged, not reported. Execution then falls
                // through and downloads whatever summaries were added before the failure, which is
                // none if the template request failed.
                if (webException.GetBaseException() is SocketException)
                {
                    Log.LogDebug(this, webException);
                }
                else
                {
                    var ex = new TestFlowDownloadException(webException.ToString(), ErrorResponseCodes.DownloadServerJobSummaryFailed);
                    OnDownloadException(this, new ExceptionEventArgs<TestFlowDownloadException>(ex));
                }
            }
            catch (Exception exception)
            {
                // Any other failure is reported, and the method returns without downloading
                // anything, even summaries already collected.
                var ex = new TestFlowDownloadException(exception.ToString(), ErrorResponseCodes.DownloadServerJobSummaryFailed);
                OnDownloadException(this, new ExceptionEventArgs<TestFlowDownloadException>(ex));
                return;
            }

            DownloadJobsFromServer(jobSummaryList, cancelToken);
        }

        private void DownloadJobsFromServer(IEnumerable<JobSummary> list, CancellationToken cancelToken)
        {
            // A failed job is logged and reported with its id, and the loop goes on to the next
            // summary; only cancellation ends it early.
            foreach (JobSummary jobSummary in list)
            {
                if (cancelToken.IsCancellationRequested)
                    return;
                try
                {
                    Log.LogDebug(this, "DownloadJobsFromServer: Start");

                    serverJobDownloader.DownloadServerJob(jobSummary, cancelToken);
                    // Each successful job moves the last-synced time forward, so it reflects the
                    // most recent finished download.
                    _synchronizationService.SetLastSyncedDateTime();
                }
                catch (Exception e)
                {
                    Log.LogError(this, e);
                    var ex = new TestFlowDownloadException(e.ToString(), ErrorResponseCodes.DownloadFailed, new Guid(jobSummary.jobId));
                    OnDownloadException(this, new ExceptionEventArgs<TestFlowDownloadException>(ex));
                }
            }
        }

        private void ServerJobDownloaderJobUpdateEvent(object sender, JobEntityChangeEventArg<ISynchroObject> e)
        {
            OnCommunicationInProgress(sender, new EventArgs<bool>(true));
        }

        private void ServerJobDownloaderJobDownloadAsyncCompleted(object sender, EventArgs<bool> e)
        {
            OnCommunicationInProgress(sender, e);
        }

        private void ServerJobDownloaderJobDownloadErrorEvent(object sender, ExceptionEventArgs<TestFlowDownloadException> e)
        {
            OnDownloadException(sender, e);
        }

        protected virtual void OnDownloadException(object sender, ExceptionEventArgs<TestFlowDownloadException> e)
        {
            // Checked first so that errors raised while offline are neither logged nor forwarded.
            if (!_synchronizationService.Online) return;

            Log.LogError(this, e.InnerException);

            if (DownloadException != null)
            {
                if (serverJobSummaries != null)
                {
                    if (e.InnerException != null)
                    {
                        TestFlowDownloadException downloadException = e.InnerException;
                        // Matches on the exception's JobId and takes the general property whose
                        // display name is Job, compared case-insensitively. If that property is
                        // missing the name becomes empty; if no job matches, the name is left as
                        // it was.
                        IJobSummary job = serverJobSummaries.FirstOrDefault(js => js.JobId == downloadException.JobId);
                        if (job != null)
                        {
                            var jobProperty = job.GeneralProperties.FirstOrDefault((prop) => (prop != null) && prop.DisplayName.Equals("Job", StringComparison.InvariantCultureIgnoreCase));
                            downloadException.JobName = (jobProperty == null) ? String.Empty : jobProperty.Value;
                        }
                    }
                }
                DownloadException(sender, e);
            }
        }

        private void OnCommunicationInProgress(object sender, EventArgs<bool> e)
        {
            // The sender and the boolean flag are not used: every call just stamps the last-synced
            // time.
            _synchronizationService.SetLastSyncedDateTime();
        }
        #endregion Methods

        #region IDisposable implementation
        public void Dispose()
        {
            Log.LogDebug(this, "Dispose");

            // Events are removed before the downloader is disposed, and both fields are then set
            // to null, so a second Dispose call does nothing.
            if (serverJobDownloader != null)
            {
                serverJobDownloader.JobDownloadErrorEvent -= ServerJobDownloaderJobDownloadErrorEvent;
                serverJobDownloader.JobUpdateEvent -= ServerJobDownloaderJobUpdateEvent;
                serverJobDownloader.ServerJobDownloadAsyncCompleted -= ServerJobDownloaderJobDownloadAsyncCompleted;

                serverJobDownloader.Dispose();
                serverJobDownloader = null;
            }
            if (jobSummaryDownloader != null)
            {
                jobSummaryDownloader.Dispose();
                jobSummaryDownloader = null;
            }
        }
        #endregion IDisposable implementation
    }
}
