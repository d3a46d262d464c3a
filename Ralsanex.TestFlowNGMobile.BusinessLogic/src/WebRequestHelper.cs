using System.Net;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    public class WebRequestHelper
    {

        /// <summary>
        /// Create HTTPWebRequest
        /// </summary>
        /// <param name="url">Request URL</param>
        /// <param name="method">POST or PATCH method</param>
        /// <param name="contentType">Content type of the request</param>
        /// <returns>The configured HttpWebRequest, or null if the URL does not create an HTTP request</returns>
        public static HttpWebRequest CreateHttpWebRequest(string url, string method, string contentType)
        {
            // Returns null for URI schemes that do not produce an HttpWebRequest. Create throws on
            // a null or malformed URL.
            var httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
            if (httpWebRequest != null)
            {
                httpWebRequest.Method = method;
                httpWebRequest.KeepAlive = true;
                httpWebRequest.Accept = "*/*";
                // Uses HTTP/1.0 together with KeepAlive. The timeout of 30000 ms is 30 seconds,
                // and redirects are returned to the caller rather than followed.
                httpWebRequest.ProtocolVersion = HttpVersion.Version10;
                httpWebRequest.Timeout = 30000;
                httpWebRequest.AllowAutoRedirect = false;
                httpWebRequest.ContentType = contentType;
            }
            return httpWebRequest;
        }

    }
}
