/*
 * Generates a PDF report for a measurement through remote reporting and measurement HTTP services,
 * then announces success or failure on the message hub. GeneratePdfReport resets the public result
 * properties, resolves the bearer token, server addresses and API key from the application state,
 * builds the HTTP clients and starts the work asynchronously. Its continuation disposes the
 * clients and publishes OnPdfReportGenerated if ReportLink ended non-empty, or OnPdfReportFailed
 * otherwise. With a bearer token, the signed-in path gets a result id, a template id and a report
 * id, polls the report and resolves a PDF file link, passing one mutable request path through
 * those steps. Without a token, the anonymous path posts a measurement summary for a report token
 * and polls a token address until it yields the link.
 */
using Easy.MessageHub;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.TestFlow.Plugin.OLX.TestFlow;
using Ralsanex.TestFlowMobile.SDK;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    /// <summary>
    /// Keeps all per-run state in instance fields: each GeneratePdfReport call overwrites the
    /// clients, addresses, token and request path, so two overlapping calls on one instance share
    /// them.
    /// </summary>
    public class ReportService : IReportService
    {
        /// <summary>
        /// Header names and media types used when building clients and request bodies; the report
        /// bodies are sent as text/plain, while the measurement upload uses application/json.
        /// </summary>
        private const string accept = "accept";
        private const string acceptTypeJson = "application/json";
        private const string contentTypeText = "text/plain";
        private const string contentTypeJson = "application/json";
        private const string authorization = "authorization";
        private const string xApiKey = "x-api-key";
        /// <summary>
        /// Run-mode names matched case-insensitively by SelectRightUrl and SelectRightApiKey, so a
        /// run mode of "qa" selects the QA address and key.
        /// </summary>
        public const string keyProd = "PROD";
        public const string keyQA = "QA";
        public const string keyDev = "DEV";
        /// <summary>
        /// Fixed reporting addresses used only on the anonymous path; when a token exists, TestFlow
        /// supplies the reporting address instead.
        /// </summary>
        private const string reportingServerProd = "https://reporting.example/anonymousreporting/reports";
        private const string reportingServerQA = "https://qa.reporting.example/anonymousreporting/reports";
        private const string reportingServerDev = "https://dev.reporting.example/stable/reports";
        /// <summary>
        /// Values sent in the x-api-key header, and only on the anonymous path.
        /// </summary>
        private const string xApiKeyValueProd = "YOUR_PROD_API_KEY";
        private const string xApiKeyValueQA = "YOUR_QA_API_KEY";
        private const string xApiKeyValueDev = "YOUR_DEV_API_KEY";
        /// <summary>
        /// Paths relative to the client base addresses; the measurement filter takes the TestFlow
        /// result id, and the template filter names the same template as templateFilter.
        /// </summary>
        private const string uriPostMeasurement = "/api/results";
        private const string uriGetMeasurement = "/api/results?$filter=metadata/resultid eq '{0}'";
        private const string uriGetTemplate = "/reporting/templates?$filter=name eq 'SingleOlxTemplate.xlsx'";
        private const string uriPostReports = "/reporting/reports";
        /// <summary>
        /// nullArgumentMessage takes a method name and an argument name; link and tokenLink take
        /// the test metadata name, to which ".pdf" is appended.
        /// </summary>
        private const string nullArgumentMessage = "{0} : {1} is NULL";
        private const string taskCancelledMessage = " Task Cancelled:{0} ";
        /// <summary>
        /// Final report statuses, compared exactly and case-sensitively by both polling loops.
        /// </summary>
        private const string statusCompleted = "Completed";
        private const string statusFailed = "Failed";
        private const string bearer = "Bearer ";
        private const string files = "files";
        private const string link = "link?name={0}.pdf";
        private const string tokenLink = "?name={0}.pdf";
        private const string templateFilter = "SingleOlxTemplate.xlsx";
        private const string fileType = ".pdf";
        /// <summary>
        /// Poll interval: each polling loop sleeps this long between requests.
        /// </summary>
        private const int timeoutPDFGenerationInMilliseconds = 500;
        /// <summary>
        /// Deadline for each polling loop, and also the Task.WaitAll timeout wrapped around that
        /// loop.
        /// </summary>
        private const int totalTimeoutForPDFGenerationInMilliseconds = 60000; // 1 mins
        /// <summary>
        /// Passed as the second argument to both client builders.
        /// </summary>
        private const int MAX_CONTENT_BUFFER = 256000;

        private readonly IMessageHub messageHub;
        private readonly ApplicationStates appStates;
        private readonly IDistanceUnitService distanceUnitService;
        private readonly ITestFlowResultService testFlowResultService;
        private readonly IOffJobResultService offJobResultService;
        private readonly IOlxUrlSessionHandlerService olxUrlSessionHandlerService;
        private readonly IOlxJsonConverter olxJsonConverter;
        /// <summary>
        /// Filled by ValidateServerInformation on every run; baseAddressMeasurement stays empty
        /// when there is no token.
        /// </summary>
        private string baseAddressMeasurement;
        private string baseAddressReporting;
        /// <summary>
        /// Holds "Bearer " plus the TestFlow token, or empty; an empty value selects the anonymous
        /// path everywhere in this class.
        /// </summary>
        private string tfmToken;
        /// <summary>
        /// Request path shared by the signed-in steps: PostReport sets it, then IsReportCompleted,
        /// GetFileId and GetFileLink each append to the previous value, so these must run in that
        /// order and once per run.
        /// </summary>
        private string requestUri;
        private string xApiKeyValue;

        /// <summary>
        /// Created by SetupHttpClients and disposed and nulled in PostReportAction;
        /// measurementClient stays null on the anonymous path.
        /// </summary>
        private HttpClient reportingClient;
        private HttpClient measurementClient;

        /// <summary>
        /// Run outcome, reset at the start of GeneratePdfReport; a non-empty ReportLink alone
        /// decides the success event, and ErrorMessage holds the text of any caught exception.
        /// </summary>
        public bool IsReportCancelled { get; set; }
        public string ReportLink { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Only stores the injected services; nothing is resolved or validated until
        /// GeneratePdfReport.
        /// </summary>
        public ReportService(ApplicationStates appStates,
                             IMessageHub messageHub,
                             ITestFlowResultService testFlowResultService,
                             IOlxJsonConverter olxJsonConverter,
                             IOffJobResultService offJobResultService,
                             IDistanceUnitService distanceUnitService,
                             IOlxUrlSessionHandlerService olxUrlSessionHandlerService)
        {
            this.messageHub = messageHub;
            this.appStates = appStates;
            this.distanceUnitService = distanceUnitService;
            this.testFlowResultService = testFlowResultService;
            this.offJobResultService = offJobResultService;
            this.olxUrlSessionHandlerService = olxUrlSessionHandlerService;
            this.olxJsonConverter = olxJsonConverter;
        }

        /// <summary>
        /// Starts one report run and returns without waiting for it. The cancellation callback is
        /// registered before the clients exist, which is why CancelHttpRequest checks each client
        /// for null. If the addresses or token are invalid, no request is made and the failure
        /// event is published at once, because ReportLink was just reset to empty.
        /// </summary>
        public void GeneratePdfReport(MeasureCore currentMeasure, CancellationToken token)
        {
            this.IsReportCancelled = false;
            this.ReportLink = string.Empty;
            this.ErrorMessage = string.Empty;

            // An already cancelled token is not registered; the run still starts, and its first
            // request, which is given the same token, observes the cancellation.
            if (!token.IsCancellationRequested)
            {
                token.Register(this.CancelHttpRequest);
            }

            if (this.ValidateServerInformation())
            {
                SetupHttpClients();
                // ContinueWith runs PostReportAction whether the run completed, faulted or was
                // cancelled; the report methods catch their own exceptions, so the outcome is read
                // from ReportLink rather than from the task.
                GeneratePdfReportViaWeb(currentMeasure, token).ContinueWith(PostReportAction); // Task running in a separate thread other than UI thread
            }
            else
            {
                PublishReportStatus();
            }
        }

        /// <summary>
        /// Maps the run outcome to exactly one event; an empty ReportLink, whether from
        /// cancellation, any caught error, a timeout or a Failed status, publishes
        /// OnPdfReportFailed.
        /// </summary>
        private void PublishReportStatus()
        {
            if (String.IsNullOrEmpty(this.ReportLink))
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
            // Clients are disposed and nulled before publishing, so a new run started from an
            // event handler builds fresh clients instead of having them disposed afterwards.
            DisposeHttpClients();
            PublishReportStatus(); // publish the report event message from the same thread where report generation was started. This allows the entire report generation to happen without blocking the UI
        }

        /// <summary>
        /// For example, token "abc" yields "Bearer abc"; a null or empty token yields empty, which
        /// switches the whole run to the anonymous path.
        /// </summary>
        private void PopulateTfmToken()
        {
            this.tfmToken = String.IsNullOrEmpty(appStates.TestFlowHandle.TestFlowAuthenticationToken) ? 
                            String.Empty : 
                            bearer + appStates.TestFlowHandle.TestFlowAuthenticationToken;
        }

        /// <summary>
        /// Without a token the measurement address stays empty, since the anonymous path never
        /// creates the measurement client.
        /// </summary>
        private void PopulateMeasurementServerUrl()
        {
            this.baseAddressMeasurement = String.IsNullOrEmpty(tfmToken) ?
                                          String.Empty :
                                          appStates.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.TFMEnvironment);
        }

        /// <summary>
        /// Without a token the run mode picks one of the fixed addresses; with a token, TestFlow
        /// supplies the reporting address directly.
        /// </summary>
        private void PopulateReportingServerUrl()
        {
            this.baseAddressReporting = String.IsNullOrEmpty(tfmToken) ?
                                        this.SelectRightUrl(appStates.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.TestFlowRunMode)) :
                                        appStates.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.TFMReportingEnvironment);
        }

        /// <summary>
        /// Returns empty for an empty or unknown mode such as "staging"; that empty address later
        /// fails IsValidReportingServer and ends the run with the failure event.
        /// </summary>
        private string SelectRightUrl(string tfmEnvironmentName)
        {
            string serverUrl = string.Empty;

            if (string.IsNullOrEmpty(tfmEnvironmentName))
            {
                serverUrl = string.Empty;
            }
            else if (string.Compare(tfmEnvironmentName, keyProd, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                serverUrl = reportingServerProd;
            }
            else if (string.Compare(tfmEnvironmentName, keyQA, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                serverUrl = reportingServerQA;
            }
            else if (string.Compare(tfmEnvironmentName, keyDev, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                serverUrl = reportingServerDev;
            }

            return serverUrl;
        }

        /// <summary>
        /// The API key is set only when there is no token; SetupReportingClient then sends it in
        /// place of the authorization header.
        /// </summary>
        private void PopulateXApiKey()
        {
            this.xApiKeyValue = String.IsNullOrEmpty(tfmToken) ?
                                  this.SelectRightApiKey(appStates.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.TestFlowRunMode)) :
                                  string.Empty;
        }

        /// <summary>
        /// Uses the same mode matching as SelectRightUrl; an unknown or empty mode gives an empty
        /// key, but that mode also gives an empty address, so such a run stops at validation.
        /// </summary>
        private string SelectRightApiKey(string tfmEnvironmentName)
        {
            string apiKey = string.Empty;

            if (String.IsNullOrEmpty(tfmEnvironmentName))
            {
                apiKey = string.Empty;            
            }
            else if (String.Compare(tfmEnvironmentName, keyProd, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                apiKey = xApiKeyValueProd;
            }
            else if (String.Compare(tfmEnvironmentName, keyQA, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                apiKey = xApiKeyValueQA;
            }
            else if (String.Compare(tfmEnvironmentName, keyDev, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                apiKey = xApiKeyValueDev;
            }

            return apiKey;
        }

        /// <summary>
        /// Order matters: the token is resolved first because the address and key choices all
        /// branch on it. For example, Offjob without a token and mode "prod" passes with the fixed
        /// production address, while Onjob without a token fails, because its measurement address
        /// is empty and Onjob requires a token.
        /// </summary>
        private bool ValidateServerInformation()
        {
            PopulateTfmToken();
            PopulateMeasurementServerUrl();
            PopulateReportingServerUrl();
            PopulateXApiKey();
            return this.IsValidMeasuremetServer() && this.IsValidReportingServer() && this.IsValidAuthToken();
        }

        /// <summary>
        /// Only Onjob requires the measurement address; every other mode passes this check.
        /// </summary>
        private bool IsValidMeasuremetServer()
        {
            if (appStates.AppMode != ApplicationStates.ApplicationMode.Onjob)
            {
                return true;
            }

            return !String.IsNullOrEmpty(baseAddressMeasurement);
        }

        private bool IsValidReportingServer()
        {
            return !String.IsNullOrEmpty(baseAddressReporting);
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so Offjob passes with or without a token, Onjob needs
        /// a token, and any other mode fails.
        /// </summary>
        private bool IsValidAuthToken()
        {
            return appStates.AppMode == ApplicationStates.ApplicationMode.Offjob ||
                   appStates.AppMode == ApplicationStates.ApplicationMode.Onjob && !String.IsNullOrEmpty(tfmToken);
        }

        /// <summary>
        /// The measurement client is built only when a token exists; the reporting client is always
        /// built.
        /// </summary>
        private void SetupHttpClients()
        {
            SetupMeasurementClient();
            SetupReportingClient();
        }

        private void SetupMeasurementClient()
        {
            if (String.IsNullOrEmpty(tfmToken))
            {
                return;
            }

            this.measurementClient = this.olxUrlSessionHandlerService.BuildMeasurementClient(this.baseAddressMeasurement, MAX_CONTENT_BUFFER);
            this.measurementClient.DefaultRequestHeaders.Add(accept, acceptTypeJson);
            this.measurementClient.DefaultRequestHeaders.Add(authorization, tfmToken);
        }

        /// <summary>
        /// Exactly one credential header is added: x-api-key on the anonymous path, or the bearer
        /// authorization header otherwise.
        /// </summary>
        private void SetupReportingClient()
        {
            this.reportingClient = this.olxUrlSessionHandlerService.BuildReportingClient(this.baseAddressReporting, MAX_CONTENT_BUFFER);
            this.reportingClient.DefaultRequestHeaders.Add(accept, acceptTypeJson);

            if (String.IsNullOrEmpty(tfmToken))
            {
                this.reportingClient.DefaultRequestHeaders.Add(xApiKey, xApiKeyValue);
            }
            else
            {
                this.reportingClient.DefaultRequestHeaders.Add(authorization, tfmToken);
            }
        }

        /// <summary>
        /// Resets the handler service before disposing the clients; nulling the fields lets
        /// CancelHttpRequest skip clients from a finished run.
        /// </summary>
        private void DisposeHttpClients()
        {
            this.olxUrlSessionHandlerService.ResetNsUrlHandlers();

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
        /// Runs as the token's callback and aborts only requests in flight; their awaits then throw
        /// TaskCanceledException, an OperationCanceledException, which the report methods record as
        /// a cancellation when it reaches them.
        /// </summary>
        private void CancelHttpRequest()
        {
            if (this.measurementClient != null)
            {
                this.measurementClient.CancelPendingRequests();
            }

            if (this.reportingClient != null)
            {
                this.reportingClient.CancelPendingRequests();
            }
        }

        /// <summary>
        /// Walks the current test down to its results and returns empty if any link in that chain
        /// is null, so GetMeasurement can skip the request.
        /// </summary>
        private string GetTfsResultId()
        {
            if (this.testFlowResultService.CurrentTest == null ||
               this.testFlowResultService.CurrentTest.TestInfo == null ||
               this.testFlowResultService.CurrentTest.TestInfo.TestProperties == null ||
               this.testFlowResultService.CurrentTest.TestInfo.TestProperties.Results == null ||
               String.IsNullOrEmpty(this.testFlowResultService.CurrentTest.TestInfo.TestProperties.Results.TfsResultId.ToString()))
            {
                return string.Empty;
            }

            return this.testFlowResultService.CurrentTest.TestInfo.TestProperties.Results.TfsResultId.ToString();
        }

        /// <summary>
        /// Branches on the same token test used when building the clients, so each path only uses
        /// the client that exists for it.
        /// </summary>
        private async Task GeneratePdfReportViaWeb(MeasureCore currentMeasure, CancellationToken token)
        {
            if (String.IsNullOrEmpty(tfmToken))
            {
                await GeneratePdfReportWithoutLogin(currentMeasure, token);
            }
            else
            {
                await GeneratePdfReportWithLogin(currentMeasure, token);
            }
        }

        /// <summary>
        /// Each step's output feeds the next, and an empty value makes the following step throw
        /// ArgumentNullException, which the general catch turns into ErrorMessage with ReportLink
        /// left empty. A false result from IsReportCompleted, caused by a Failed status or a
        /// timeout, ends the run with no link and no error message.
        /// </summary>
        private async Task GeneratePdfReportWithLogin(MeasureCore currentMeasure, CancellationToken token)
        {
            try
            {
                string resultId;

                // Offjob uploads the measurement to obtain its result id; every other mode looks
                // the id up from the TestFlow result id.
                if (appStates.AppMode == ApplicationStates.ApplicationMode.Offjob)
                {
                    //for offjob we need to PostMeasurement to token
                    resultId = await PostMeasurement(currentMeasure, token);
                }
                else
                {
                    //for onjob we need to GetMeasurement to token
                    resultId = await GetMeasurement(token);
                }

                string templateId = await GetTemplateId(resultId, token);
                string reportId = await PostReport(resultId, templateId, token);

                // Task.Run moves the blocking wait inside IsReportCompleted onto a pool thread, so
                // this async method does not block its caller's thread while polling.
                if (await Task.Run(() => IsReportCompleted(reportId, token)))
                {
                    string fileId = await GetFileId(token);
                    this.ReportLink = await GetFileLink(currentMeasure, fileId, token);
                }
            }
            catch (OperationCanceledException opEx)
            {
                // A cancellation keeps its own message, tagged with the method name, and sets
                // IsReportCancelled for callers that read the outcome after the failure event.
                this.ErrorMessage = opEx.Message + string.Format(taskCancelledMessage, nameof(GeneratePdfReportWithLogin));
                this.IsReportCancelled = true;
            }
            catch (Exception ex)
            {
                // Any other failure, including the ArgumentNullException from an empty id or an
                // AggregateException from a polling task, only records the message.
                this.ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Two steps: post the measurement summary to get a report token, then poll the token
        /// address for the link; an empty token makes GetReportUsingToken throw.
        /// </summary>
        private async Task GeneratePdfReportWithoutLogin(MeasureCore currentMeasure, CancellationToken cancellationToken)
        {
            try
            {
                string reportToken = await PostReportForToken(currentMeasure, cancellationToken);
                // Blocks a pool thread until polling completes, fails, times out or is cancelled.
                this.ReportLink = await Task.Run(() => this.GetReportUsingToken(currentMeasure, reportToken, cancellationToken));
            }
            catch (OperationCanceledException opEx)
            {
                this.ErrorMessage = opEx.Message + string.Format(taskCancelledMessage, nameof(GeneratePdfReportWithoutLogin));
                this.IsReportCancelled = true;
            }
            catch (Exception ex)
            {
                this.ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Builds one JSON body by merging the brief measurement info with the report model, then
        /// posts it to the reporting base address itself rather than to a relative path. Returns
        /// the token from the response, or empty on a failed status or a null body.
        /// </summary>
        private async Task<string> PostReportForToken(MeasureCore currentMeasure, CancellationToken cancellationToken)
        {
            string reportToken = string.Empty;

            // Prepare json Body to send Information
            string briefInfo = this.olxJsonConverter.ConvertToBriefInfo(currentMeasure, this.offJobResultService.Session.DeviceInformation.Serial, this.offJobResultService.Session.DeviceCommandService.DeviceConnectInfo.UniqueId);
            JObject briefInfoBodyContent = JObject.Parse(briefInfo);

            // Locale example: a UI culture of "en-US" is sent as "en-us".
            ITimeZoneService tzService = Factory.IocInstance.Get<ITimeZoneService>();
            ReportModelForToken reportModelForToken = new ReportModelForToken
            {
                Name = currentMeasure.TestRecord.Name,
                TemplateName = templateFilter,
                Parameters =
                {
                    TimeZone = tzService.GetTimezoneInfo(),
                    DistanceUnit = this.distanceUnitService.GetFormattedUnit(),
                    Locale = CultureInfo.CurrentUICulture.Name.ToLower()
                }
            };

            string reportModelForTokenStr = JsonConvert.SerializeObject(reportModelForToken);
            var content1 = JObject.Parse(reportModelForTokenStr);
            // Merge folds the report model's properties into the brief-info object, so the body
            // carries both sets of fields at its top level.
            briefInfoBodyContent.Merge(content1);

            // The JSON body is labelled text/plain, matching PostReport.
            var jsonContent = new StringContent(briefInfoBodyContent.ToString(), Encoding.UTF8, contentTypeText);
            HttpResponseMessage response = await this.reportingClient.PostAsync(new Uri(baseAddressReporting), jsonContent, cancellationToken);

            if (response != null && response.IsSuccessStatusCode)
            {
                var reportPostResponse = JsonConvert.DeserializeObject<ReportResponseWithToken>(await response.Content.ReadAsStringAsync());
                if (reportPostResponse != null)
                {
                    reportToken = reportPostResponse.Token;
                }
            }

            return reportToken;
        }

        /// <summary>
        /// Polls base + "/" + token + "?name=" + test name + ".pdf" until the status is final; for
        /// example, token "t1" and test "Run7" give base + "/t1?name=Run7.pdf". The loop runs on
        /// its own task while this method blocks in Task.WaitAll for up to 60 s or until the token
        /// is cancelled.
        /// </summary>
        private string GetReportUsingToken(MeasureCore currentMeasure, string reportToken, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(reportToken))
            {
                throw new ArgumentNullException(string.Format(nullArgumentMessage, nameof(GetReportUsingToken), nameof(reportToken)));
            }

            string fileLink = string.Empty;

            Uri tokenUri = new Uri(baseAddressReporting + "/" + reportToken + String.Format(tokenLink, currentMeasure.OlmMeasurement.TestMetadata.Name));

            // The deadline is fixed before the loop starts, so time spent in slow requests also
            // counts against the 60 s.
            DateTime pollDeadline = DateTime.UtcNow.AddMilliseconds(totalTimeoutForPDFGenerationInMilliseconds);

            Task taskGetReport = Task.Run(async () =>
            {
                // A "Completed" or "Failed" status or the 60 s deadline ends the loop. Any other
                // status or a failed request waits 500 ms and polls again. The status match is
                // exact and case-sensitive.
                while (DateTime.UtcNow < pollDeadline)
                {
                    HttpResponseMessage responseGetFileLink = await this.reportingClient.GetAsync(tokenUri, cancellationToken);
                    if (responseGetFileLink != null)
                    {
                        if (responseGetFileLink.IsSuccessStatusCode)
                        {
                            var reportGetResponse = JsonConvert.DeserializeObject<ReportResponseWithLink>(await responseGetFileLink.Content.ReadAsStringAsync());
                            if (string.Equals(reportGetResponse.Status, statusCompleted))
                            {
                                fileLink = reportGetResponse.Link;
                                break;
                            }
                            else if (string.Equals(reportGetResponse.Status, statusFailed))
                            {
                                break;
                            }

                            //Sleep
                            Thread.Sleep(timeoutPDFGenerationInMilliseconds);
                            continue;
                        }
                    }

                    // Reached after a null or unsuccessful response, so HTTP errors that do not
                    // throw are retried until the deadline.
                    Thread.Sleep(timeoutPDFGenerationInMilliseconds);
                }
            });

            // WaitAll returns false on timeout instead of throwing, so a loop still running at 60
            // s leaves fileLink empty; a cancelled token throws OperationCanceledException here.
            Task.WaitAll(new Task[] { taskGetReport }, totalTimeoutForPDFGenerationInMilliseconds, cancellationToken);

            return fileLink;
        }

        /// <summary>
        /// Uploads the converted measurement as JSON and returns the new result id, or empty on a
        /// failed status or a null body. The requestUri it sets is overwritten by GetTemplateId
        /// before any further use.
        /// </summary>
        private async Task<string> PostMeasurement(MeasureCore currentMeasure, CancellationToken token)
        {
            string resultId = string.Empty;
            var jsonContent = new StringContent(olxJsonConverter.Convert(currentMeasure, this.offJobResultService.Session.DeviceInformation.Serial, this.offJobResultService.Session.DeviceCommandService.DeviceConnectInfo.UniqueId), Encoding.UTF8, contentTypeJson);
            this.requestUri = uriPostMeasurement;

            HttpResponseMessage responsePostMeasurement = await this.measurementClient.PostAsync(this.requestUri, jsonContent, token);
            if (responsePostMeasurement != null && responsePostMeasurement.IsSuccessStatusCode)
            {
                var postMeasurementResponse = JsonConvert.DeserializeObject<MeasurementInfoResponse>(await responsePostMeasurement.Content.ReadAsStringAsync());
                if (postMeasurementResponse != null)
                {
                    resultId = postMeasurementResponse.Id;
                }
            }

            return resultId;
        }

        /// <summary>
        /// Queries results whose metadata result id equals the TestFlow id; for example, id 42
        /// gives the filter "metadata/resultid eq '42'". Takes the ResultId of the first match, and
        /// returns empty when there is no TestFlow id or no match.
        /// </summary>
        private async Task<string> GetMeasurement(CancellationToken token)
        {
            string resultId = string.Empty;
            string tfsResultId = GetTfsResultId(); // get resultId from TestFlow

            if (string.IsNullOrEmpty(tfsResultId))
            {
                return resultId;
            }

            requestUri = string.Format(uriGetMeasurement, tfsResultId);

            HttpResponseMessage responseGetMeasurement = await measurementClient.GetAsync(requestUri, token);
            if (responseGetMeasurement != null && responseGetMeasurement.IsSuccessStatusCode)
            {
                var getResultsModel = JsonConvert.DeserializeObject<GetResultsModel>(await responseGetMeasurement.Content.ReadAsStringAsync());
                if (getResultsModel != null && getResultsModel.Results != null && getResultsModel.Results.Count > 0)
                {
                    resultId = getResultsModel.Results[0].ResultId;
                }
            }

            return resultId;
        }

        /// <summary>
        /// The result id is only checked here, never sent; the request is a fixed filter by
        /// template name, and the first template whose name equals templateFilter exactly is taken.
        /// No match returns empty, which PostReport rejects.
        /// </summary>
        private async Task<string> GetTemplateId(string resultId, CancellationToken token)
        {
            if (string.IsNullOrEmpty(resultId))
            {
                throw new ArgumentNullException(string.Format(nullArgumentMessage, nameof(GetTemplateId), nameof(resultId)));
            }

            string templateId = string.Empty;
            requestUri = uriGetTemplate;

            HttpResponseMessage responseGetTemplate = await this.reportingClient.GetAsync(requestUri, token);
            if (responseGetTemplate != null && responseGetTemplate.IsSuccessStatusCode)
            {
                var templateResponseModel = JsonConvert.DeserializeObject<TemplateResponseModel>(await responseGetTemplate.Content.ReadAsStringAsync());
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

        /// <summary>
        /// Requests a report for one result with the chosen template, the time zone, the distance
        /// unit and the lower-cased locale, and returns the new report id or empty. Setting
        /// requestUri to the reports path here provides the base that IsReportCompleted extends.
        /// </summary>
        private async Task<string> PostReport(string resultId, string templateId, CancellationToken token)
        {
            if (string.IsNullOrEmpty(templateId))
            {
                throw new ArgumentNullException(string.Format(nullArgumentMessage, nameof(PostReport), nameof(templateId)));
            }

            string reportId = string.Empty;

            ITimeZoneService tzService = Factory.IocInstance.Get<ITimeZoneService>();
            ReportModel postReportModel = new ReportModel();
            postReportModel.Results[0] = resultId;
            postReportModel.Parameters.TemplateId = templateId;
            postReportModel.Parameters.TimeZone = tzService.GetTimezoneInfo();
            postReportModel.Parameters.DistanceUnit = this.distanceUnitService.GetFormattedUnit();
            postReportModel.Parameters.Locale = CultureInfo.CurrentUICulture.Name.ToLower();
            var content = new StringContent(JsonConvert.SerializeObject(postReportModel), Encoding.UTF8, contentTypeText);
            this.requestUri = uriPostReports;

            HttpResponseMessage responsePostReport = await this.reportingClient.PostAsync(requestUri, content, token);
            if (responsePostReport != null && responsePostReport.IsSuccessStatusCode)
            {
                var reportPostResponse = JsonConvert.DeserializeObject<ReportModelBase>(await responsePostReport.Content.ReadAsStringAsync());
                if (reportPostResponse != null)
                {
                    reportId = reportPostResponse.ReportId;
                }
            }

            return reportId;
        }

        /// <summary>
        /// Polls requestUri + "/" + reportId, for example "/reporting/reports/r9", and returns true
        /// on Completed or false on Failed or timeout. Like GetReportUsingToken, it blocks in
        /// Task.WaitAll for up to 60 s, and the extended requestUri stays set for GetFileId.
        /// </summary>
        private bool IsReportCompleted(string reportId, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(reportId))
            {
                throw new ArgumentNullException(string.Format(nullArgumentMessage, nameof(IsReportCompleted), nameof(reportId)));
            }

            bool isReportId = false;

            this.requestUri = this.requestUri + "/" + reportId;

            DateTime pollDeadline = DateTime.UtcNow.AddMilliseconds(totalTimeoutForPDFGenerationInMilliseconds);

            Task taskWaitForReportCompletion = Task.Run(async () =>
            {
                // A "Completed" or "Failed" status or the 60 s deadline ends the loop. Any other
                // status or a failed request waits 500 ms and polls again.
                while (DateTime.UtcNow < pollDeadline)
                {
                    HttpResponseMessage responseWaitForReportCompletion = await this.reportingClient.GetAsync(requestUri, cancellationToken);
                    if (responseWaitForReportCompletion != null)
                    {
                        if (responseWaitForReportCompletion.IsSuccessStatusCode)
                        {
                            var reportGetResponse = JsonConvert.DeserializeObject<ReportResponseWithLink>(await responseWaitForReportCompletion.Content.ReadAsStringAsync());

                            // Completed is the only status that returns true; Failed stops polling
                            // early with false.
                            if (String.Equals(reportGetResponse.Status, statusCompleted))
                            {
                                isReportId = true;
                                break;
                            }
                            else if (string.Equals(reportGetResponse.Status, statusFailed))
                            {
                                break;
                            }

                            //Sleep
                            Thread.Sleep(timeoutPDFGenerationInMilliseconds);
                            continue;
                        }
                    }

                    // Null or unsuccessful responses fall through to here and are retried after
                    // the interval.
                    Thread.Sleep(timeoutPDFGenerationInMilliseconds);
                }
            });

            Task.WaitAll(new Task[] { taskWaitForReportCompletion }, totalTimeoutForPDFGenerationInMilliseconds, cancellationToken);

            return isReportId;
        }

        /// <summary>
        /// Lists the report files at requestUri + "/files" and returns the id of the first file
        /// whose extension is .pdf, compared case-insensitively, so "out.PDF" matches and
        /// "out.xlsx" does not; returns empty if none match.
        /// </summary>
        private async Task<string> GetFileId(CancellationToken token)
        {
            string fileId = string.Empty;

            requestUri = requestUri + "/" + files;

            HttpResponseMessage responseGetFileId = await this.reportingClient.GetAsync(requestUri, token);
            if (responseGetFileId != null && responseGetFileId.IsSuccessStatusCode)
            {
                var responseGetFileIds = JsonConvert.DeserializeObject<System.Collections.Generic.List<ReportFileId>>(await responseGetFileId.Content.ReadAsStringAsync());
                if (responseGetFileIds != null && responseGetFileIds.Count > 0)
                {
                    foreach (var responseGetFile in responseGetFileIds)
                    {
                        if (string.Equals(Path.GetExtension(responseGetFile.Name), fileType, StringComparison.OrdinalIgnoreCase))
                        {
                            fileId = responseGetFile.FileId;
                            break;
                        }
                    }
                }
            }

            return fileId;
        }

        /// <summary>
        /// Builds the final path, for example "/reporting/reports/r9/files/f3/link?name=Run7.pdf"
        /// for file f3 and test Run7. The returned link becomes ReportLink, which decides the
        /// success event.
        /// </summary>
        private async Task<string> GetFileLink(MeasureCore currentMeasure, string fileId, CancellationToken token)
        {
            if (string.IsNullOrEmpty(fileId))
            {
                throw new ArgumentNullException(string.Format(nullArgumentMessage, nameof(GetFileLink), nameof(fileId)));
            }

            string fileLink = string.Empty;

            requestUri = requestUri + "/" + fileId + "/" + string.Format(link, currentMeasure.OlmMeasurement.TestMetadata.Name);

            HttpResponseMessage responseGetFileLink = await this.reportingClient.GetAsync(requestUri, token);
            if (responseGetFileLink != null && responseGetFileLink.IsSuccessStatusCode)
            {
                var fileLinkModel = JsonConvert.DeserializeObject<ReportFileLink>(await responseGetFileLink.Content.ReadAsStringAsync());
                if (fileLinkModel != null)
                {
                    fileLink = fileLinkModel.Link;
                }
            }

            return fileLink;
        }
    }
}
