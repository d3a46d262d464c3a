/*
 * Sends job and file requests to the TestFlow server and blocks until each reply arrives. SendRaw
 * adds the session token header and turns transport failures and timeouts into WebException; Check
 * then turns any unsuccessful status into ServerPersistencyException, telling the authentication
 * about a 401 first. Send and GetFile choose whether a 404 counts as "not there" or as a failure.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.JobManager.Client
{
    /// <summary>
    /// The job routes of the TestFlow server ({TFS}/jobmanager/v1/jobs/...), called with the session
    /// token of the signed-in user. An unreachable server gives a WebException, a refused session asks
    /// for a new login, any other refusal gives a ServerPersistencyException.
    /// </summary>
    internal class TestFlowServer
    {
        /// <summary>
        /// One client is shared by all instances; once a request passes 100 seconds its
        /// cancellation surfaces as a WebException from SendRaw.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };

        private readonly string address;
        private readonly UserAuthentication authentication;

        public TestFlowServer(string address, UserAuthentication authentication)
        {
            // Trailing slashes are trimmed so that the routes below contain a single slash before
            // "jobmanager".
            this.address = address?.TrimEnd('/');
            this.authentication = authentication;
        }

        /// <summary>
        /// The stored job ({"summary": ..., "job": ...}), or null when the server has none.
        /// </summary>
        public JObject GetJob(Guid jobId)
        {
            // Null on a 404, or when the reply has no data.result.
            return (JObject)Send(HttpMethod.Get, JobRoute(jobId), null, true)?["data"]?["result"];
        }

        /// <summary>
        /// Stores the job and gives back its offsets ({"jobOffset", "testOffset"}).
        /// </summary>
        public JObject PutJob(Guid jobId, JObject summary, JObject job)
        {
            var body = new StringContent(new JObject { ["summary"] = summary, ["job"] = job }.ToString(), Encoding.UTF8, "application/json");
            // A 404 here is not treated as empty: it goes to Check and throws.
            return (JObject)Send(HttpMethod.Put, JobRoute(jobId), body, false)["data"]["result"];
        }

        /// <summary>
        /// False when the server had no such job.
        /// </summary>
        public bool DeleteJob(Guid jobId)
        {
            // True for any successful reply, false on a 404.
            return Send(HttpMethod.Delete, JobRoute(jobId), null, true) != null;
        }

        public void PutFile(Guid jobId, Guid fileId, string path)
        {
            // The file stream stays open until Send has read the whole reply, and is closed
            // afterwards.
            using (var stream = File.OpenRead(path))
                Send(HttpMethod.Put, FileRoute(jobId, fileId), new StreamContent(stream), false);
        }

        /// <summary>
        /// Writes the file to the path; false when the server has no such file.
        /// </summary>
        public bool GetFile(Guid jobId, Guid fileId, string path)
        {
            using (var response = SendRaw(HttpMethod.Get, FileRoute(jobId, fileId), null))
            {
                // Checked before Check, so a missing file gives false instead of an exception.
                if (response.StatusCode == HttpStatusCode.NotFound)
                    return false;
                Check(response);
                // The folder and the file are created only after a successful status, so a failed
                // download leaves nothing behind.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var file = File.Create(path))
                    response.Content.CopyToAsync(file).GetAwaiter().GetResult();
                return true;
            }
        }

        public void DeleteFile(Guid jobId, Guid fileId)
        {
            // A 404 is ignored, so deleting a file the server lacks does not throw.
            Send(HttpMethod.Delete, FileRoute(jobId, fileId), null, true);
        }

        private string JobRoute(Guid jobId) => $"{address}/jobmanager/v1/jobs/{jobId}";

        private string FileRoute(Guid jobId, Guid fileId) => $"{address}/jobmanager/v1/jobs/{jobId}/files/{fileId}";

        private JObject Send(HttpMethod method, string uri, HttpContent content, bool notFoundIsNull)
        {
            using (var response = SendRaw(method, uri, content))
            {
                if (notFoundIsNull && response.StatusCode == HttpStatusCode.NotFound)
                    return null;
                Check(response);
                return JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            }
        }

        private HttpResponseMessage SendRaw(HttpMethod method, string uri, HttpContent content)
        {
            using (var request = new HttpRequestMessage(method, uri) { Content = content })
            {
                // An empty value is sent when there is no token, so the header is always present.
                request.Headers.Add("TFS_AUTH_TOKEN", authentication.ServerSessionToken ?? string.Empty);
                try
                {
                    return Client.SendAsync(request).GetAwaiter().GetResult();
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException)
                {
                    // Connection errors and timeouts alike are reported as ConnectFailure.
                    throw new WebException(ex.Message, ex, WebExceptionStatus.ConnectFailure, null);
                }
            }
        }

        private void Check(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
                return;
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                authentication.SessionRejected();
            string info = null;
            try
            {
                // A body that cannot be parsed, or has no data.status.info, leaves info null.
                info = (string)JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult())["data"]?["status"]?["info"];
            }
            catch (Exception)
            {
            }
            // The reason is always Unknown; the message is the server's info or, failing that, the
            // status name, for example "Forbidden".
            throw new ServerPersistencyException(ServerPersistencyErrorReason.Unknown, info ?? response.StatusCode.ToString());
        }
    }
}
