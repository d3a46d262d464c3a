/*
 * Builds the job-list query from a category and a filter, sends it with the session token over one
 * HttpClient shared by every instance, and maps the JSON answer onto the nested response types
 * (data, then result, then list of job summaries). Connection failures and non-success statuses
 * both come out as WebException. The cancellation token given at construction applies to each
 * request of the instance.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.TFSCommunication
{
    /// <summary>
    /// Downloads the job summary list of the TestFlow server: GET {TFS}/jobmanager/v1/jobs.
    /// </summary>
    public class ServerJobSummaryDownloadOperation : IDisposable
    {
        /// <summary>
        /// Static so every operation reuses one connection pool. The 30-second timeout covers the
        /// whole request, and a timeout or cancellation comes out as an OperationCanceledException
        /// rather than a WebException.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private readonly ITFSCommunicationOptions options;
        private readonly CancellationToken cancellationToken;

        public ServerJobSummaryDownloadOperation(ITFSCommunicationOptions options, CancellationToken cancellationToken)
        {
            this.options = options;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// The jobs of a category ("All", "Template" or "Personalized"); a failed request throws a WebException.
        /// </summary>
        public JobSummaryListResponse DownloadJobSummaryList(string category, JobListFilterOptions filter, string sessionToken)
        {
            // The booleans are lower-cased because bool.ToString gives "True" or "False"; true is
            // sent as "true". A null user id is sent as an empty value, and a trailing slash on
            // the server address is trimmed so only one separator precedes jobmanager.
            var uri = $"{options.TFSServerAddress?.TrimEnd('/')}/jobmanager/v1/jobs?category={Uri.EscapeDataString(category)}"
                      + $"&showUnassignedOperatorA={filter.ShowUnassignedOperatorA.ToString().ToLowerInvariant()}"
                      + $"&showUnassignedOperatorB={filter.ShowUnassignedOperatorB.ToString().ToLowerInvariant()}"
                      + $"&userId={Uri.EscapeDataString(filter.CurrentUserId ?? string.Empty)}";
            using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
            {
                request.Headers.Add("TFS_AUTH_TOKEN", sessionToken ?? string.Empty);
                HttpResponseMessage response;
                try
                {
                    response = Client.SendAsync(request, cancellationToken).GetAwaiter().GetResult();
                }
                catch (HttpRequestException ex)
                {
                    // Only connection-level failures are mapped here, with status ConnectFailure
                    // and no response attached.
                    throw new WebException(ex.Message, ex, WebExceptionStatus.ConnectFailure, null);
                }
                using (response)
                {
                    // The body is read before the status check so the server's error text goes
                    // into the message, e.g. "Job list: 401 " followed by the body.
                    var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                        throw new WebException($"Job list: {(int)response.StatusCode} {text}", WebExceptionStatus.ProtocolError);
                    // A body that is the JSON literal null yields null; when result is present but
                    // has no list key, the list stays the empty default.
                    return JsonConvert.DeserializeObject<JobSummaryListResponse>(text);
                }
            }
        }

        /// <summary>
        /// Nothing to release: the HttpClient is static and outlives each operation.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class JobSummaryListResponse
    {
        [JsonProperty("data")]
        public JobSummaryListData Data { get; set; }
    }

    public class JobSummaryListData
    {
        [JsonProperty("result")]
        public JobSummaryListResult Result { get; set; }
    }

    public class JobSummaryListResult
    {
        [JsonProperty("list")]
        public List<JobSummary> List { get; set; } = new List<JobSummary>();
    }
}
