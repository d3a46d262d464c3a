using System.Collections.Generic;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.TFSCommunication;
using Ralsanex.TestFlow.Utility;
using Ralsanex.TestFlow.Utility.ExceptionTools;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    /// <summary>
    /// Fetches job summaries for one category, paged through the filter options and authorised by
    /// the access token.
    /// </summary>
    public interface IServerJobSummaryDownloader : System.IDisposable
    {
        /// <summary>
        /// Gets Job summary list from server
        /// </summary>
        /// <param name="jobListFilterOptions">Set filter option to use pagination (skip, first)</param>
        /// <returns>List of job summaries</returns>
        IEnumerable<JobSummary> GetServerJobSummaryList(string jobCategory, JobListFilterOptions jobListFilterOptions, string accessToken);
    }
}
