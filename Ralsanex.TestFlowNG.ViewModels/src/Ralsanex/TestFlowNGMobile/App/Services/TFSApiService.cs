/*
 * Reads a test's geolocation and a job's test details from a web API, returning the results
 * synchronously. Each public call reloads the session token and server address, returns null if
 * either is missing, builds a fresh HttpClient with JSON and token headers, blocks on an async
 * GET, and disposes the client. The instance fields carry the client, token and URI between these
 * helper steps. A failed geolocation call leaves an error in ErrorDialogMessage; a failed
 * test-details call just yields null.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Ralsanex.TestFlow.JobManager.Definitions;
using Newtonsoft.Json;
using System.Collections.Generic;
using Ralsanex.TestFlowNG.ViewModels.Reports;
using Newtonsoft.Json.Linq;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNG.ViewModels.Dialog;

namespace Ralsanex.TestFlowNGMobile.App.Services
{
    public class TFSApiService
    {
        #region Constants
        private const string ACCEPT = "accept";
        private const string ACCEPT_TYPE_JSON = "application/json";
        /// <summary>
        /// Relative to the client's BaseAddress; job "J1" with limit 50 gives
        /// "/jobmanager/v1/jobs/J1/tests/details?limit=50".
        /// </summary>
        private const string URL_GET_LOCATION = "/jobmanager/v1/jobs/{0}/test/{1}/geolocation";
        private const string URL_GET_TESTDETAILS = "/jobmanager/v1/jobs/{0}/tests/details?limit={1}";

        /// <summary>
        /// Used as a request header name whose value is the session token.
        /// </summary>
        private const string AUTHORIZATION_KEY = "TFS_AUTH_TOKEN";
        #endregion

        #region Private members
        private readonly Ralsanex.TestFlowNG.ViewModels.ServerConfigurationService configurationService;
        private readonly IUserAuthentication authentication;
        private string baseTfsServerAddress;
        private string tfmToken;

        private string requestUri;
        private HttpClient getHttpClient;
        #endregion

        #region Public Properties
        /// <summary>
        /// Starts as None and is only ever set to an error here, so a later successful call does
        /// not reset it.
        /// </summary>
        public DialogMessage ErrorDialogMessage { get; private set; }
        #endregion

        #region Constructor
        public TFSApiService(Ralsanex.TestFlowNG.ViewModels.ServerConfigurationService configService,IUserAuthentication userAuthentication)
        {
            this.configurationService = configService;
            this.authentication = userAuthentication;
            this.ErrorDialogMessage = DialogMessage.None;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Returns null when no user is logged in, no server address is configured, or the request
        /// fails.
        /// </summary>
        public Geolocation RetrieveGeoLocation(string selectedJobId, string testId)
        {
            Geolocation geoLocationData = null;

            if (this.ValidateServerInformation())
            {
                SetupHttpClient();

                geoLocationData = RetrieveGeoLocationViaWeb(selectedJobId, testId);

                DisposeHttpClients();
            }
            return geoLocationData;
        }
        /// <summary>
        /// Failures return null without touching ErrorDialogMessage.
        /// </summary>
        public List<TestDetails> RetrieveTestDetails(string selectedJobId, int maxTestLimit)
        {
            List<TestDetails> testDetailsData = null;

            if (this.ValidateServerInformation())
            {
                SetupHttpClient();

                testDetailsData = RetrieveTestDetailsDataViaWeb(selectedJobId, maxTestLimit);

                DisposeHttpClients();
            }
            return testDetailsData;
        }
        #endregion

        private bool ValidateServerInformation()
        {
            // Read on each call so a new login or server setting is picked up; with no logged-in
            // user the token is empty and validation fails.
            this.tfmToken = this.authentication.CurrentLoginUser != null ? this.authentication.CurrentLoginUser.ServerSessionToken : string.Empty;
            this.baseTfsServerAddress = this.configurationService.Current.TFSWebApiAddress ;

            return (!string.IsNullOrEmpty(tfmToken) && !string.IsNullOrEmpty(baseTfsServerAddress));
        }

        private void SetupHttpClient()
        {
            // Built outside any try block, so an address that new Uri rejects throws to the
            // caller. Requests time out after 30 seconds.
            getHttpClient = new HttpClient { BaseAddress = new Uri(baseTfsServerAddress), Timeout = TimeSpan.FromSeconds(30) };
            getHttpClient.DefaultRequestHeaders.Add(ACCEPT, ACCEPT_TYPE_JSON);
            getHttpClient.DefaultRequestHeaders.Add(AUTHORIZATION_KEY, tfmToken);
        }

        private void DisposeHttpClients()
        {
            if (getHttpClient != null)
            {
                getHttpClient.Dispose();
                getHttpClient = null;
            }
        }
        private Geolocation RetrieveGeoLocationViaWeb(string selectedJobId, string testId)
        {
            Geolocation geoLocationData = null;

            try
            {
                // .Result blocks until the request finishes, and its failures reach this catch
                // wrapped in an AggregateException.
                geoLocationData = this.RetrieveGeoLocationAsync(selectedJobId, testId).Result;
            }
           catch (Exception)
            {                
                // Any exception, including a timeout or a JSON error, overwrites a message set
                // inside the async method.
                this.ErrorDialogMessage = DialogMessage.LocationErrorRetrieve;
            }

            return geoLocationData;
        }

        private List<TestDetails> RetrieveTestDetailsDataViaWeb(string selectedJobId, int maxTestLimit)
        {
            List<TestDetails> testDetailsData=null;

            try
            {
                testDetailsData = this.RetrieveTestDetailsAsync(selectedJobId, maxTestLimit).Result;
            }
            catch (Exception)
            {
            }
            return testDetailsData;
        }

        private async Task<Geolocation> RetrieveGeoLocationAsync(string selectedJobId, string testId)
        {
            requestUri = string.Format(URL_GET_LOCATION, selectedJobId, testId);
            HttpResponseMessage httpResponseMsg = await this.getHttpClient.GetAsync(requestUri);

            // A failed HTTP status or a missing Geolocation sets NoDataAvailable. A null
            // deserialized result returns null and sets no message, and a null Data or Result
            // throws into the caller's catch.
            if (httpResponseMsg != null && httpResponseMsg.IsSuccessStatusCode)
            {
                string responseString = await httpResponseMsg.Content.ReadAsStringAsync();
                LocationResponseModel result = JsonConvert.DeserializeObject<LocationResponseModel>(responseString);

                if (result != null)
                {
                   if(result.Data.Result.Geolocation!=null)
                   {
                        return result.Data.Result.Geolocation;
                   }
                    this.ErrorDialogMessage = DialogMessage.LocationErrorNoDataAvailable;
                }
            }            
            else
            {
                this.ErrorDialogMessage = DialogMessage.LocationErrorNoDataAvailable;
            }
            return null;
        }
        private async Task<List<TestDetails>> RetrieveTestDetailsAsync(string selectedJobId, int maxTestLimit)
        {
            List<TestDetails> serializeData = null;

            requestUri = string.Format(URL_GET_TESTDETAILS, selectedJobId, maxTestLimit);
            HttpResponseMessage httpResponseMsg = await this.getHttpClient.GetAsync(requestUri);

            if (httpResponseMsg != null && httpResponseMsg.IsSuccessStatusCode)
            {
                // JObject.Parse throws on anything that is not a JSON object, and a missing key
                // makes the chained indexers dereference null; both surface in the caller's empty
                // catch as a null result.
                Newtonsoft.Json.Linq.JObject childObj = JObject.Parse(await httpResponseMsg.Content.ReadAsStringAsync());
                if (childObj != null)
                {
                    // The status code in the body is checked apart from the HTTP status, so HTTP
                    // 200 with a body code of "404" returns null.
                    if (childObj["data"]["status"]["code"].ToString() == "200")
                    {
                        JToken testsObject = childObj["data"]["result"];
                        // An empty result object or array yields null, not an empty list.
                        if (testsObject.HasValues)
                        {
                            // The result token goes back to text and is deserialized as a
                            // TestDetailTfsResponse, whose TestDetails list is returned.
                            serializeData = JsonConvert.DeserializeObject<TestDetailTfsResponse>(testsObject.ToString()).TestDetails;
                        }
                    }
                }
            }            
            return serializeData;
        }
    }
}
