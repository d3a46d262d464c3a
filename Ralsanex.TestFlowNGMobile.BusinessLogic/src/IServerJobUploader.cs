/*
 * Uploads a local job summary to the server, given all server job summaries, list filter options,
 * an access token and a job-list-view flag. Errors and completion are reported through the two
 * events.
 */
using System;
using System.Collections.Generic;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.TFSCommunication;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    public interface IServerJobUploader : IDisposable
    {
        IServerJobSummaryDownloader JobSummaryDownloader { get; set; }

        event EventHandler<ExceptionEventArgs<TestFlowUploadException>> JobUploadErrorEvent;
        event EventHandler<EventArgs<bool>> JobUploadComplete;
        void UploadJobToServer(IJobSummary localJobSummary, IList<JobSummary> serverAllJobSummaries,
            JobListFilterOptions filterOptions, string accessToken, bool isJobListView);
    }
}
