/*
 * Builds a PDF report for a measurement through remote HTTP services and announces the outcome on
 * a message hub. GeneratePdfReport clears the public result properties, reads a bearer token,
 * server addresses and an API key from the application state, creates the HttpClients, and starts
 * an async chain; a continuation on that chain disposes the clients and publishes success or
 * failure. With a sign-in token, the chain finds or posts the measurement, looks up a template,
 * posts a report, polls until the report is done and then resolves a file link. Without a token,
 * it posts one merged JSON body and polls a token URI for the link. The relative request path
 * lives in the shared requestUri field, so later steps build on the path left by earlier ones and
 * must run in order.
 */
using Easy.MessageHub;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.TestFlow.Plugin.OLX.TestFlow;
using Ralsanex.TestFlowMobile.SDK;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    /// <summary>
    /// Per-run state is kept in instance fields, and GeneratePdfReport overwrites those fields on
    /// every call.
    /// </summary>
    public class ReportService : IReportService
    {

        #region http client relative constants

        #region Http header keys
        private const string accept = "accept";
        private const string acceptTypeJson = "application/json";
        private const string contentTypeText = "text/plain";
        private const string contentTypeJson = "application/json";
        private const string authorization = "authorization";
        private const string xApiKey = "x-api-key";
        /// <summary>
        /// These keys are compared case-insensitively with the environment name by SelectRightUrl
        /// and SelectRightApiKey, so "dev" matches DEV.
        /// </summary>
        public const string keyProd = "PROD";
        public const string keyQA = "QA";
        public const string keyDev = "DEV";
        /// <summary>
        /// These reporting base addresses are picked by environment name and are used only when no
        /// sign-in token is available.
        /// </summary>
        private const string reportingServerProd = "https://reports.example/anonymousreporting/reports"; 
        private const string reportingServerQA = "https://reports-qa.example/anonymousreporting/reports"; 
        private const string reportingServerDev = "https://reports-dev.example/stable/reports";
        /// <summary>
        /// The key matching the environment is sent in the x-api-key header, and only on the path
        /// without a token.
        /// </summary>
        private const string xApiKeyValueProd = "YOUR_PROD_API_KEY";
        private const string xApiKeyValueQA = "YOUR_QA_API_KEY";
        private const string xApiKeyValueDev = "YOUR_DEV_API_KEY";
        #endregion

        #region http client relative Uris
        /// <summary>
        /// These paths are relative to the base address of the measurement or reporting client that
        /// sends them.
        /// </summary>
        private const string uriPostMeasurement = "/api/results";
        /// <summary>
        /// GetMeasurement fills {0} with the TFS result id; for id 42 the path ends with "resultid
        /// eq '42'".
        /// </summary>
        private const string uriGetMeasurement = "/api/results?$filter=metadata/resultid eq '{0}'";
        private const string uriGetTemplate = "/reporting/templates?$filter=name eq 'SingleOlxTemplate.xlsx'";
        private const string uriPostReports = "/reporting/reports";
        #endregion

        #region exception messages
        /// <summary>
        /// Filled with the method name and the argument name, for example "GetTemplateId : resultId
        /// is NULL".
        /// </summary>
        private const string nullArgumentMessage = "{0} : {1} is NULL";
        /// <summary>
        /// Appended after the exception message, with the name of the method that caught it.
        /// </summary>
        private const string taskCancelledMessage = " Task Cancelled:{0} ";
        #endregion

        #region others
        /// <summary>
        /// Compared case-sensitively with the Status field of each poll response; any other status
        /// keeps the poll going.
        /// </summary>
        private const string statusCompleted = "Completed";
        private const string statusFailed = "Failed";
        /// <summary>
        /// The trailing space separates the scheme from the token, giving "Bearer abc" for token
        /// "abc".
        /// </summary>
        private const string bearer = "Bearer ";
        private const string files = "files";
        private const string link = "link";
        /// <summary>
        /// GetTemplateId requires an exact match with this name, which is the same name used in the
        /// uriGetTemplate filter.
        /// </summary>
        private const string templateFilter = "SingleOlxTemplate.xlsx";
        private const string fileType = ".pdf";
        /// <summary>
        /// This is the pause between polls; with the 60000 ms limit below, a poll loop sleeps at
        /// most 120 times, plus the time the requests take.
        /// </summary>
        private const int timeoutPDFGenerationInMilliseconds = 500;
        private const int totalTimeoutForPDFGenerationInMilliseconds = 1000 * 60; //60 secs
        #endregion
        #endregion

        #region private fields
        private readonly IMessageHub messageHub;
        private readonly ApplicationStates appStates;
        private readonly IDistanceUnitService distanceUnitService;
        private readonly IOlxJsonConverter olxJsonConverter;
        private readonly ITestFlowResultService testFlowResultService;
        private readonly IOffJobResultService offJobResultService;

        /// <summary>
        /// These fields are recomputed by the Populate methods each time ValidateServerInformation
        /// runs.
        /// </summary>
        private string baseAddressMeasurement;
        private string baseAddressReporting;
        private string tfmToken;
        /// <summary>
        /// Holds the current relative path for the login flow; PostReport sets
        /// "/reporting/reports", then IsReportCompleted, GetFileId and GetFileLink each append to
        /// it, giving "/reporting/reports/r1", "/reporting/reports/r1/files" and
        /// "/reporting/reports/r1/files/f9/link".
        /// </summary>
        private string requestUri;
        private string xApiKeyValue;
        /// <summary>
        /// These clients are created in SetupHttpClients and disposed in PostReportAction;
        /// measurementClient stays null when there is no token.
        /// </summary>
        private HttpClient reportingClient;
        private HttpClient measurementClient;
        #endregion

        #region public properties
        /// <summary>
        /// Reset at the start of each GeneratePdfReport call and set by the async chain, so readers
        /// should check them after the status event is published.
        /// </summary>
        public bool IsReportCancelled { get; set; }
        public string ReportLink { get; set; }
        public string ErrorMessage { get; set; }
        #endregion

        public ReportService(
            ApplicationStates appStates,
            IMessageHub messageHub,
            ITestFlowResultService testFlowResultService,
            IOlxJsonConverter olxJsonConverter,
            IOffJobResultService offJobResultService,
            IDistanceUnitService distanceUnitService
            )
        {
            this.messageHub = messageHub;
            this.appStates = appStates;
            this.distanceUnitService = distanceUnitService;
            this.testFlowResultService = testFlowResultService;
            this.offJobResultService = offJobResultService;
            this.olxJsonConverter = olxJsonConverter;
        }

        /// <summary>
        /// Returns before any HTTP work finishes; the result arrives as an OnPdfReportGenerated or
        /// OnPdfReportFailed message, chosen by whether ReportLink ended up non-empty.
        /// </summary>
        public void GeneratePdfReport(MeasureCore currentMeasure, CancellationToken token)
        {
            IsReportCancelled = false;
            ReportLink = string.Empty;
            ErrorMessage = string.Empty;
            // The callback is registered only on a live token, and it cancels requests on
            // whichever clients exist when cancellation happens.
            if (!token.IsCancellationRequested)
            {
                token.Register(() => CancelHttpRequest());
            }
            // When validation fails, ReportLink is still empty from the reset above, so a failure
            // is published.
            if (ValidateServerInformation())
            {
                SetupHttpClients();
                // The continuation runs however the task ends; the inner methods catch exceptions
                // into ErrorMessage, so the outcome is carried by ReportLink.
                GeneratePdfReportViaWeb(currentMeasure, token).ContinueWith(PostReportAction);
            }
            else
            {
                PublishReportStatus();
            }
        }

        private void PublishReportStatus()
        {
            // An empty link counts as failure, which covers cancelled runs, caught errors, failed
            // reports and poll timeouts.
            if (string.IsNullOrEmpty(ReportLink))
            {
                messageHub.Publish(new OnPdfReportFailed());
            }
            else
            {
                messageHub.Publish(new OnPdfReportGenerated());
            }
        }

        private void PostReportAction(Task obj)
        {
            // The clients are released before the status is published; the finished task itself is
            // not inspected.
            DisposeHttpClients();
            PublishReportStatus();
        }

        private void PopulateTfmToken()
        {
            // The token is empty when the TestFlow token is missing; otherwise it is the header
            // value, such as "Bearer abc".
            tfmToken = string.IsNullOrEmpty(appStates.TestFlowHandle.TestFlowAuthenticationToken) ? string.Empty :
                        bearer + appStates.TestFlowHandle.TestFlowAuthenticationToken;
        }

        private void PopulateMeasurementServerUrl()
        {
            // The measurement server address is read only when there is a token; an empty address
            // fails validation in Onjob mode.
            baseAddressMeasurement = string.IsNullOrEmpty(tfmToken) ? string.Empty : appStates.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.TFSWebApiAddress);
        }

        private void PopulateReportingServerUrl()
        {
            // Without a token, the address comes from the environment mapping; with a token, it
            // comes from the reporting address supplied by TestFlow.
            baseAddressReporting = string.IsNullOrEmpty(tfmToken) ? SelectRightUrl(appStates.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.EnvironmentName)) :
                    appStates.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.TAndMReportingServerAddress);
        }

        /// <summary>
        /// An unknown or empty name, such as "STAGE", yields an empty URL, which then fails
        /// IsValidReportingServer.
        /// </summary>
        private string SelectRightUrl(string tfmEnvironmentName)
        {
            string url = string.Empty;
            if(string.IsNullOrEmpty(tfmEnvironmentName))
            {
                url = string.Empty;
            }
            else if(string.Compare(tfmEnvironmentName, keyProd, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                url = reportingServerProd;
            }
            else if (string.Compare(tfmEnvironmentName, keyQA, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                url = reportingServerQA;
            }
            else if (string.Compare(tfmEnvironmentName, keyDev, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                url = reportingServerDev;
            }
            return url;
        }

        private void PopulateXApiKey()
        {
            // A key is chosen only for the path without a token; with a token the value is empty
            // and never sent.
            xApiKeyValue = string.IsNullOrEmpty(tfmToken) ? SelectRightApiKey(appStates.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.EnvironmentName)) : string.Empty;
            
        }

        /// <summary>
        /// Uses the same mapping as SelectRightUrl; an unmatched name gives an empty key.
        /// </summary>
        private string SelectRightApiKey(string tfmEnvironmentName)
        {
            string xApi = string.Empty;
            if (string.IsNullOrEmpty(tfmEnvironmentName))
            {
                xApi = string.Empty;
            }
            else if (string.Compare(tfmEnvironmentName, keyProd, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                xApi = xApiKeyValueProd;
            }
            else if (string.Compare(tfmEnvironmentName, keyQA, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                xApi = xApiKeyValueQA;
            }
            else if (string.Compare(tfmEnvironmentName, keyDev, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                xApi = xApiKeyValueDev;
            }
            return xApi;
        }

        private bool ValidateServerInformation()
        {
            // The token must be populated first, because each of the following steps branches on
            // tfmToken.
            PopulateTfmToken();
            PopulateMeasurementServerUrl();
            PopulateReportingServerUrl();
            PopulateXApiKey();
            // The checks run in order and stop at the first false result.
            return IsValidMeasuremetServer() && IsValidReportingServer() && IsValidAuthToken();
        }

        private bool IsValidMeasuremetServer()
        {
            // Only Onjob mode needs a measurement address, and that address exists only when there
            // is a token.
            if (appStates.AppMode != ApplicationStates.ApplicationMode.Onjob)
            {
                return true;
            }
            else
            {
                return !string.IsNullOrEmpty(baseAddressMeasurement);
            }
        }

        private bool IsValidReportingServer()
        {
            return !string.IsNullOrEmpty(baseAddressReporting);
        }

        private bool IsValidAuthToken()
        {
            // Offjob passes without a token and Onjob needs one; any other mode fails here.
            return (appStates.AppMode == ApplicationStates.ApplicationMode.Offjob || 
                    (appStates.AppMode == ApplicationStates.ApplicationMode.Onjob && !string.IsNullOrEmpty(tfmToken)));
        }

        private void SetupHttpClients()
        {
            SetupMeasurementClient();
            SetupReportingClient();
        }

        private void SetupMeasurementClient()
        {
            // Without a token, the anonymous flow never touches the measurement client, so none is
            // built.
            if(string.IsNullOrEmpty(tfmToken))
            {
                return;
            }
            // new Uri throws for an invalid or relative address; this call runs outside the async
            // try blocks, so the exception reaches the caller of GeneratePdfReport.
            measurementClient = new HttpClient { BaseAddress = new Uri(baseAddressMeasurement) };
            measurementClient.DefaultRequestHeaders.Add(accept, acceptTypeJson);
            measurementClient.DefaultRequestHeaders.Add(authorization, tfmToken);
        }

        private void SetupReportingClient()
        {
            reportingClient = new HttpClient { BaseAddress = new Uri(baseAddressReporting) };
            reportingClient.DefaultRequestHeaders.Add(accept, acceptTypeJson);
            // Exactly one credential header is sent: the API key when there is no token, the
            // bearer token otherwise.
            if (string.IsNullOrEmpty(tfmToken))
            {
                reportingClient.DefaultRequestHeaders.Add(xApiKey, xApiKeyValue);
            }
            else
            {
                reportingClient.DefaultRequestHeaders.Add(authorization, tfmToken);
            }
        }

        /// <summary>
        /// Setting the fields to null means a later cancellation callback finds no clients to
        /// cancel.
        /// </summary>
        private void DisposeHttpClients()
        {
            if (reportingClient != null)
            {
                reportingClient.Dispose();
                reportingClient = null;
            }

            if (measurementClient != null)
            {
                measurementClient.Dispose();
                measurementClient = null;
            }
        }

        /// <summary>
        /// Runs from the token registration, possibly on another thread, and only affects clients
        /// that still exist at that moment.
        /// </summary>
        private void CancelHttpRequest()
        {
            if (measurementClient != null)
            {
                measurementClient.CancelPendingRequests();
            }
            if (reportingClient != null)
            {
                reportingClient.CancelPendingRequests();
            }
        }

        
        /// <summary>
        /// Returns empty when any link in the chain is null; GetMeasurement then yields an empty
        /// id, and GetTemplateId throws.
        /// </summary>
        private string GetTfsResultId()
        {
            if (testFlowResultService.CurrentTest != null && testFlowResultService.CurrentTest.TestInfo != null &&
                testFlowResultService.CurrentTest.TestInfo.TestProperties != null &&
                testFlowResultService.CurrentTest.TestInfo.TestProperties.Results != null &&
                !string.IsNullOrEmpty(testFlowResultService.CurrentTest.TestInfo.TestProperties.Results.TfsResultId.ToString()))
            {
                return testFlowResultService.CurrentTest.TestInfo.TestProperties.Results.TfsResultId.ToString();
            }
            return string.Empty;
        }

        private string GetTimezoneInfo()
        {
            // The display name of the local zone is sent as the TimeZone parameter in both report
            // flows.
            return TimeZoneInfo.Local.DisplayName;
        }


        #region Report related async methods
        private async Task GeneratePdfReportViaWeb(MeasureCore currentMeasure, CancellationToken token)
        {
            // The flow is chosen by whether a token is present, not by the application mode.
            if (string.IsNullOrEmpty(tfmToken))
            {
                await GeneratePdfReportWithoutLogin(currentMeasure, token);
            }
            else
            {
                await GeneratePdfReportWithLogin(currentMeasure, token);
            }
        }

        /// <summary>
        /// An empty id from any step makes the next step throw ArgumentNullException; the general
        /// catch stores its message, and ReportLink stays empty.
        /// </summary>
        private async Task GeneratePdfReportWithLogin(MeasureCore currentMeasure, CancellationToken token)
        {
            try
            {
                string reportId, templateId;
                string resultId;
                // Offjob creates a new result from the measurement; other modes look up an
                // existing result by its TFS id.
                if (appStates.AppMode == ApplicationStates.ApplicationMode.Offjob)
                {
                    resultId = await PostMeasurement(currentMeasure, token);
                }
                else
                {

                    resultId = await GetMeasurement(token);
                }

                templateId = await GetTemplateId(resultId, token);
                reportId = await PostReport(resultId, templateId, token);

                // IsReportCompleted blocks while it polls, so it runs on the thread pool to keep
                // this method awaiting rather than blocking.
                if (await Task.Run(() => IsReportCompleted(reportId, token)))
                {
                    var fileId = await GetFileId(token);
                    // The resultId variable is reused to hold the final file link.
                    resultId = await GetFileLink(fileId, token);
                    ReportLink = resultId;
                }
            }
            catch (OperationCanceledException ex)
            {
                // HttpClient signals cancelled requests with TaskCanceledException, which derives
                // from OperationCanceledException, so such requests are recorded as cancellation.
                ErrorMessage = ex.Message + string.Format(taskCancelledMessage, "GeneratePdfReportWithLogin");
                IsReportCancelled = true;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
        }

        private async Task GeneratePdfReportWithoutLogin(MeasureCore currentMeasure, CancellationToken cancellationToken)
        {
            try
            {
                // An empty token makes GetReportUsingToken throw ArgumentNullException, and the
                // general catch records it.
                var reportToken = await PostReportForToken(currentMeasure, cancellationToken);
                // Polling blocks the thread, so it runs on the thread pool.
                ReportLink = await Task.Run(() => GetReportUsingToken(reportToken, cancellationToken));

            }
            catch (OperationCanceledException ex)
            {
                ErrorMessage = ex.Message + string.Format(taskCancelledMessage, "GeneratePdfReportWithoutLogin");
                IsReportCancelled = true;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
        }

        private async Task<string> PostReportForToken(MeasureCore currentMeasure, CancellationToken cancellationToken)
        {
            string reportToken = string.Empty;
            //creating merged json object
            JObject measureData = JObject.Parse(olxJsonConverter.ConvertToBriefInfo(currentMeasure, offJobResultService.Session.DeviceInformation.Serial, offJobResultService.Session.DeviceCommandService.DeviceConnectInfo.UniqueId));
            // The report name, template and parameters are serialized and then merged into the
            // measurement JSON; Json.NET Merge adds new properties, merges nested objects and
            // replaces same-named values with those from parameters.
            JObject parameters = JObject.Parse(JsonConvert.SerializeObject(new ReportModelForToken
            {
                Name = currentMeasure.TestRecord.Name,
                TemplateName = templateFilter,
                Parameters =
                {
                    TimeZone = GetTimezoneInfo(),
                    DistanceUnit = distanceUnitService.GetFormattedUnit()
                }
            }));
            measureData.Merge(parameters);

            // The JSON body is sent with a text/plain content type.
            HttpContent httpContent = new StringContent(measureData.ToString(), Encoding.UTF8, contentTypeText);
            // The request goes to the reporting base address itself as an absolute Uri, not to a
            // relative path.
            HttpResponseMessage responseMessage = await reportingClient.PostAsync(new Uri(baseAddressReporting), httpContent, cancellationToken);
            // A non-success response leaves the token empty, which ends the flow in
            // GetReportUsingToken.
            if (responseMessage != null && responseMessage.IsSuccessStatusCode)
            {
                string response = await responseMessage.Content.ReadAsStringAsync();
                var reportResponse = JsonConvert.DeserializeObject<ReportResponseWithToken>(response);
                if (reportResponse != null)
                {
                    reportToken = reportResponse.Token;
                }
            }
            return reportToken;
        }

        private string GetReportUsingToken(string reportToken, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(reportToken))
            {
                throw new ArgumentNullException(string.Format(nullArgumentMessage, "GetReportUsingToken", "reportToken"));
            }
            string fileLink = string.Empty;
            // Appends the token to the base address, for example base + "/abc123".
            var tokenUri = new Uri(baseAddressReporting + "/" + reportToken);
            // One deadline bounds both the loop and the wait below, so neither outlives 60000 ms.
            var pollDeadline = DateTime.UtcNow.AddMilliseconds(totalTimeoutForPDFGenerationInMilliseconds);
            Task task = Task.Run(async () =>
            {
                // Completed stores the link and stops, Failed stops with an empty link, and any
                // other status or a non-success response sleeps 500 ms and tries again.
                while (DateTime.UtcNow < pollDeadline)
                {
                    HttpResponseMessage responseMessage = await reportingClient.GetAsync(tokenUri, cancellationToken);
                    if (responseMessage != null)
                    {

                        if (responseMessage.IsSuccessStatusCode)
                        {
                            string response = await responseMessage.Content.ReadAsStringAsync();
                            var reportResponse = JsonConvert.DeserializeObject<ReportResponseWithLink>(response);
                            // An exception inside this task faults it, and Task.WaitAll then
                            // rethrows it as AggregateException, which the caller's general catch
                            // records.
                            if (reportResponse.Status == statusCompleted)
                            {
                                fileLink = reportResponse.Link;
                                break;
                            }
                            else if (reportResponse.Status == statusFailed)
                            {
                                break;
                            }
                            // Waits 500 ms before the next poll; continue skips the second sleep
                            // at the bottom of the loop.
                            System.Threading.Thread.Sleep(timeoutPDFGenerationInMilliseconds);
                            continue;
                        }
                    }
                    // Reached for a null or non-success response, so failed requests are retried
                    // at the same pace.
                    System.Threading.Thread.Sleep(timeoutPDFGenerationInMilliseconds);
                }
            });
            // Waits until the task ends, 60000 ms pass, or the token is cancelled; fileLink is
            // captured by the lambda and is still empty after a timeout or a Failed status.
            Task.WaitAll(new[] { task }, totalTimeoutForPDFGenerationInMilliseconds, cancellationToken);
            return fileLink;
        }

        private async Task<string> PostMeasurement(MeasureCore currentMeasure, CancellationToken token)
        {
            string resultId = string.Empty;
            // The measurement is sent as JSON together with the device serial and the unique
            // connection id.
            HttpContent httpContent = new StringContent(olxJsonConverter.Convert(currentMeasure, offJobResultService.Session.DeviceInformation.Serial, offJobResultService.Session.DeviceCommandService.DeviceConnectInfo.UniqueId), Encoding.UTF8, acceptTypeJson);
            // Sets the shared path; the login flow later replaces it in GetTemplateId and
            // PostReport.
            requestUri = uriPostMeasurement;
            HttpResponseMessage responseMessage = await measurementClient.PostAsync(requestUri, httpContent, token);
            if (responseMessage != null && responseMessage.IsSuccessStatusCode)
            {
                string response = await responseMessage.Content.ReadAsStringAsync();
                MeasurementInfoResponse measurementInfoResponse = JsonConvert.DeserializeObject<MeasurementInfoResponse>(response);
                if (measurementInfoResponse != null)
                {
                    // The id of the newly created result becomes the resultId used for the report.
                    resultId = measurementInfoResponse.Id;
                }
            }
            return resultId;
        }

        private async Task<string> GetMeasurement(CancellationToken token)
        {
            string resultId = string.Empty;
            var tfsResultId = GetTfsResultId();
            // With no TFS id, no request is made, and the empty result makes GetTemplateId throw.
            if (string.IsNullOrEmpty(tfsResultId))
            {
                return resultId;
            }
            // The id is inserted into the filter without URL encoding.
            requestUri = string.Format(uriGetMeasurement, tfsResultId);
            HttpResponseMessage responseMessage = await measurementClient.GetAsync(requestUri, token);
            if (responseMessage != null && responseMessage.IsSuccessStatusCode)
            {
                string jsonResponse = await responseMessage.Content.ReadAsStringAsync();
                GetResultsModel resultsModel = JsonConvert.DeserializeObject<GetResultsModel>(jsonResponse);
                if (resultsModel != null && resultsModel.Results != null && resultsModel.Results.Count > 0)
                {
                    // Only the first matching result is used.
                    resultId = resultsModel.Results[0].ResultId;
                }
            }
            return resultId;
        }

        private async Task<string> GetTemplateId(string resultId, CancellationToken token)
        {
            // Throwing here stops the login flow, because the caller's catch ends the chain.
            if (string.IsNullOrEmpty(resultId))
            {
                throw new ArgumentNullException(string.Format(nullArgumentMessage, "GetTemplateId", "resultId"));
            }
            string templateId = string.Empty;
            requestUri = uriGetTemplate;
            HttpResponseMessage responseMessage = await reportingClient.GetAsync(requestUri, token);
            if (responseMessage != null && responseMessage.IsSuccessStatusCode)
            {
                string jsonResponse = await responseMessage.Content.ReadAsStringAsync();
                TemplateResponseModel templateResponseModel = JsonConvert.DeserializeObject<TemplateResponseModel>(jsonResponse);
                // Count is checked first, then the templates are searched for the first one whose
                // name matches exactly.
                if (templateResponseModel != null && templateResponseModel.Count > 0)
                {
                    foreach (var template in templateResponseModel.Templates)
                    {
                        if (template.Name == templateFilter)
                        {
                            templateId = template.TemplateId;
                            break;
                        }
                    }
                }
            }
            return templateId;
        }

        private async Task<string> PostReport(string resultId, string templateId, CancellationToken token)
        {
            // resultId is not checked again here, because GetTemplateId has already rejected an
            // empty value.
            if (string.IsNullOrEmpty(templateId))
            {
                throw new ArgumentNullException(string.Format(nullArgumentMessage, "PostReport", "templateId"));
            }
            string reportId = string.Empty;
            ReportModel reportModel = new ReportModel();
            // Writes the result id into the first slot of Results rather than adding a new
            // element.
            reportModel.Results[0] = resultId;
            reportModel.Parameters.TemplateId = templateId;
            reportModel.Parameters.TimeZone = GetTimezoneInfo();
            reportModel.Parameters.DistanceUnit = distanceUnitService.GetFormattedUnit();

            HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(reportModel), Encoding.UTF8, contentTypeText);
            // Leaves requestUri at "/reporting/reports", which IsReportCompleted extends with the
            // report id.
            requestUri = uriPostReports;
            HttpResponseMessage responseMessage = await reportingClient.PostAsync(requestUri, httpContent, token);
            if (responseMessage != null && responseMessage.IsSuccessStatusCode)
            {
                string response = await responseMessage.Content.ReadAsStringAsync();
                ReportModelBase measurementInfoResponse = JsonConvert.DeserializeObject<ReportModelBase>(response);
                if (measurementInfoResponse != null)
                {
                    reportId = measurementInfoResponse.ReportId;
                }
            }
            return reportId;
        }

        private bool IsReportCompleted(string reportId, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(reportId))
            {
                throw new ArgumentNullException(string.Format(nullArgumentMessage, "IsReportCompleted", "reportId"));
            }
            bool isReportId = false;

            // Depends on PostReport having set requestUri last; with report id "r1" the path
            // becomes "/reporting/reports/r1".
            requestUri = requestUri + "/" + reportId;

            // Uses the same poll loop as GetReportUsingToken, but the result is only a completion
            // flag.
            var pollDeadline = DateTime.UtcNow.AddMilliseconds(totalTimeoutForPDFGenerationInMilliseconds);
            Task task = Task.Run(async () =>
            {
                while (DateTime.UtcNow < pollDeadline)
                {
                    HttpResponseMessage responseMessage = await reportingClient.GetAsync(requestUri, cancellationToken);
                    if (responseMessage != null)
                    {

                        if (responseMessage.IsSuccessStatusCode)
                        {
                            string response = await responseMessage.Content.ReadAsStringAsync();
                            var reportResponse = JsonConvert.DeserializeObject<ReportResponseWithLink>(response);
                            if (reportResponse.Status == statusCompleted)
                            {
                                isReportId = true;
                                break;
                            }
                            else if (reportResponse.Status == statusFailed)
                            {
                                break;
                            }
                            System.Threading.Thread.Sleep(timeoutPDFGenerationInMilliseconds);
                            continue;
                        }
                    }
                    System.Threading.Thread.Sleep(timeoutPDFGenerationInMilliseconds);
                }
            });
            // This waits at most 60000 ms for the polling task. A timeout returns false, and the
            // loop ends at the same deadline. A cancelled token throws OperationCanceledException, which
            // GeneratePdfReportWithLogin records as a cancellation.
            Task.WaitAll(new[] { task }, totalTimeoutForPDFGenerationInMilliseconds, cancellationToken);
            return isReportId;
        }

        private async Task<string> GetFileId(CancellationToken token)
        {
            string fileId = string.Empty;
            // Extends the report path, giving for example "/reporting/reports/r1/files".
            requestUri = requestUri + "/" + files;
            HttpResponseMessage responseMessage = await reportingClient.GetAsync(requestUri, token);
            if (responseMessage != null && responseMessage.IsSuccessStatusCode)
            {
                string response = await responseMessage.Content.ReadAsStringAsync();
                // Picks the first file whose extension matches .pdf ignoring case, so "Report.PDF"
                // matches.
                var reportFileIdResponse = JsonConvert.DeserializeObject<System.Collections.Generic.List<ReportFileId>>(response);
                if (reportFileIdResponse != null && reportFileIdResponse.Count > 0)
                {
                    foreach (var item in reportFileIdResponse)
                    {
                        if (string.Equals(Path.GetExtension(item.Name), fileType, StringComparison.OrdinalIgnoreCase))
                        {
                            fileId = item.FileId;
                            break;
                        }
                    }
                }
            }
            return fileId;
        }

        private async Task<string> GetFileLink(string fileId, CancellationToken token)
        {
            if (string.IsNullOrEmpty(fileId))
            {
                throw new ArgumentNullException(string.Format(nullArgumentMessage, "GetFileLink", "fileId"));
            }
            string fileLink = string.Empty;
            // Builds the link path from the files path, for example
            // "/reporting/reports/r1/files/f9/link".
            requestUri = requestUri + "/" + fileId + "/" + link;
            HttpResponseMessage responseMessage = await reportingClient.GetAsync(requestUri, token);
            if (responseMessage != null && responseMessage.IsSuccessStatusCode)
            {
                string response = await responseMessage.Content.ReadAsStringAsync();
                ReportFileLink reportFileLink = JsonConvert.DeserializeObject<ReportFileLink>(response);
                if (reportFileLink != null)
                {
                    // This link becomes ReportLink, which turns the published outcome into
                    // success.
                    fileLink = reportFileLink.Link;
                }
            }
            return fileLink;
        }
        #endregion
    }
}
