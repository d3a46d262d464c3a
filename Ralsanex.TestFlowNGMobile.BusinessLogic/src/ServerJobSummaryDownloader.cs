using System.Collections.Generic;
using System.Threading;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.TFSCommunication;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    /// <summary>
    /// Job List downloader.
    /// </summary>
    public class ServerJobSummaryDownloader : IServerJobSummaryDownloader
    {
        readonly ITFSCommunicationOptions _tfsCommunicationOptions;

        readonly IUserAuthentication _authentication;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Ralsanex.TestFlowNGMobile.BusinessLogic.ServerJobSummaryDownloader"/> class.
        /// </summary>
        /// <param name="tfsCommunicationOptions">This instance holds tfs connection options, server, port, use https.</param>
        public ServerJobSummaryDownloader(ITFSCommunicationOptions tfsCommunicationOptions, IUserAuthentication authentication)
        {
            this._tfsCommunicationOptions = tfsCommunicationOptions;
            this._authentication = authentication;
        }

        /// <summary>
        /// Gets the server job summary list.
        /// </summary>
        /// <returns>The server job summary list.</returns>
        /// <param name="jobCategoryToDownload">Which JobList To Downloads.</param>
		public IEnumerable<JobSummary> GetServerJobSummaryList(string jobCategoryToDownload , JobListFilterOptions jobListFilterOptions, string accessToken)
        {
			// Mutates the caller's filter options so the server filters by the logged-in user;
			// CurrentLoginUser must be set beforehand.
			jobListFilterOptions.CurrentUserId = _authentication.CurrentLoginUser.UserId;

			// we does not need cancellation token, we exactly need a List , cancelation should e handled by UI
			var cancelToken = new CancellationToken();
			ServerJobSummaryDownloadOperation downloadOperation = new ServerJobSummaryDownloadOperation(this._tfsCommunicationOptions, cancelToken);
			// Blocks on the result, so this call must not run on the UI thread.
			return downloadOperation.DownloadJobSummaryList(jobCategoryToDownload, jobListFilterOptions, accessToken).Data.Result.List;
        }

        /// <summary>
        /// Holds no resources: each list request uses its own operation.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
