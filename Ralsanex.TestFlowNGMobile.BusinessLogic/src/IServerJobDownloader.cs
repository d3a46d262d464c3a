using System;
using System.Threading;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.TFSCommunication;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    /// <summary>
    /// Handles download of Job from server.
    /// DownloadServerJob downloads all the files for the job.
    /// </summary>
    public interface IServerJobDownloader : IDisposable
    {
        /// <summary>
        /// Configuration for the job manager that receives the downloaded job.
        /// </summary>
        IJobManagerConfiguration JobManagerConfiguration { get; set; }

        /// <summary>
        /// Raised per failure; completion is still reported separately through
        /// ServerJobDownloadAsyncCompleted with a success flag.
        /// </summary>
        event EventHandler<ExceptionEventArgs<TestFlowDownloadException>> JobDownloadErrorEvent;
        event EventHandler<EventArgs<bool>> ServerJobDownloadAsyncCompleted;
        /// <summary>
        /// Raised as each downloaded job entity changes, so views can refresh before the whole
        /// download ends.
        /// </summary>
        event EventHandler<JobEntityChangeEventArg<ISynchroObject>> JobUpdateEvent;
        /// <summary>
        /// Downloads server job  and its components.
        /// <param name="jobIds">Server and Local ID for the job being downloaded</param>
        /// <param name="cancelToken">Cancellation token to cancel async task</param>
        /// </summary>
        void DownloadServerJob(JobSummary jobIds, CancellationToken cancelToken);
    }
}
