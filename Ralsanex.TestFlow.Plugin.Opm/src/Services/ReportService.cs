/*
 * Builds a PDF report for a MeasureCore measurement through a reporting web server and announces
 * the outcome on the message hub. GeneratePdfReport resets the status properties, reads the auth
 * token, server addresses and API key from appStates into fields, builds the HttpClients, and
 * starts an asynchronous flow. When that flow ends, a continuation disposes the clients and
 * publishes OnPdfReportGenerated or OnPdfReportFailed, depending only on ReportLink. With a token,
 * the flow obtains a result id, finds a template, posts a report, polls it, then fetches the PDF's
 * file link. Without a token, it posts to an environment-specific anonymous server for a report
 * token and polls a URL built from that token.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

using Easy.MessageHub;

using Ralsanex.Opm.Core;
using Ralsanex.TestFlow.Plugin.Opm.Events;

using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.Resources;

using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure.Contracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlow.Plugin.Opm.Services
{
    /// <summary>
    /// All per-report state (token, addresses, clients, requestUri and the three public properties)
    /// sits in instance fields, and each GeneratePdfReport call overwrites it.
    /// </summary>
    internal sealed class ReportService : IReportService
    {
        /// <summary>
        /// Sub-type values put into the template query; they are chosen from the first
        /// measurement's type.
        /// </summary>
        private const string OPM_SUB_TYPE_LOSS = "Loss";
        private const string OPM_SUB_TYPE_POWER = "Power";
        private const string ACCEPT = "accept";
        private const string ACCEPT_TYPE_JSON = "application/json";
        private const string CONTENT_TYPE_TEXT = "text/plain";
        private const string CONTENT_TYPE_JSON = "application/json";
        private const string AUTHORIZATION = "authorization";
        private const string X_API_KEY = "x-api-key";
        private const string KEY_PROD = "PROD";
        private const string KEY_QA = "QA";
        private const string KEY_DEV = "DEV";
        /// <summary>
        /// Anonymous reporting servers, used only when there is no auth token; SelectRightUrl picks
        /// one by environment name.
        /// </summary>
        private const string REPORTING_SERVER_PROD = "https://reporting-prod.example/anonymousreporting/reports";
        private const string REPORTING_SERVER_QA = "https://reporting-qa.example/anonymousreporting/reports";
        private const string REPORTING_SERVER_DEV = "https://reporting-dev.example/stable/reports";
        /// <summary>
        /// Per-environment keys sent in the x-api-key header on the anonymous path;
        /// SelectRightApiKey picks one by the same environment name.
        /// </summary>
        private const string X_API_KEY_VALUE_PROD = "<PROD_API_KEY>";
        private const string X_API_KEY_VALUE_QA = "<QA_API_KEY>";
        private const string X_API_KEY_VALUE_DEV = "<DEV_API_KEY>";
        /// <summary>
        /// Relative URIs that are resolved against the client's base address; {0} in the GET
        /// filters is replaced by a TFS result id or a measurement sub-type.
        /// </summary>
        private const string URI_POST_MEASUREMENT = "/api/results";
        private const string URI_GET_MEASUREMENT = "/api/results?$filter=metadata/resultid eq '{0}'";
        private const string URI_GET_TEMPLATE = "/reporting/templates?$filter=measurementType eq 'OPM' and metadata/measurementSubType eq '{0}' and category eq 'Single'";
        private const string URI_POST_REPORTS = "/reporting/reports";
        /// <summary>
        /// Format arguments are the method name and then the argument name, as used by the
        /// ArgumentNullException throws below.
        /// </summary>
        private const string NULL_ARGUMENT_MESSAGE = "{0} : {1} is NULL";
        private const string TASK_CANCELLED_MESSAGE = " Task Cancelled:{0} ";
        private const string STATUS_COMPLETED = "Completed";
        private const string STATUS_FAILED = "Failed";
        private const string BEARER = "Bearer ";
        private const string FILES = "files";
        /// <summary>
        /// LINK follows a file id segment in the logged-in flow, while TOKEN_LINK is appended
        /// straight after the report token in the anonymous flow; {0} is the report name.
        /// </summary>
        private const string LINK = "link?name={0}.pdf";
        private const string TOKEN_LINK = "?name={0}.pdf";
        private const string ANONYMOUS_TEMPLATE_NAME_LOSS = "LossReportTemplate.xlsx";
        private const string ANONYMOUS_TEMPLATE_NAME_POWER = "PowerReportTemplate.xlsx";
        private const string FILE_TYPE = ".pdf";
        /// <summary>
        /// Pause between status polls. With 500 ms per pause, at most 120 pauses fit into the 60000
        /// ms total wait, and fewer when the requests themselves take time.
        /// </summary>
        private const int TIMEOUT_PDF_GENERATION_IN_MILLISECONDS = 500;
        private const int TOTAL_TIMEOUT_FOR_PDF_GENERATION_IN_MILLISECONDS = 60000;
        /// <summary>
        /// Buffer size handed to both client builders in urlSessionHandlerService.
        /// </summary>
        private const int MAX_CONTENT_BUFFER = 256000;

        private readonly IMessageHub messageHub;
        private readonly ApplicationStates appStates;
        private readonly ITestFlowResultService testFlowResultService;
        private readonly IOffJobResultService offJobResultService;
        private readonly IUrlSessionHandlerService urlSessionHandlerService;
        private readonly IOpmJsonConverter opmJsonConverter;


        /// <summary>
        /// Filled by ValidateServerInformation on every report; an empty tfmToken selects the
        /// anonymous path throughout the class.
        /// </summary>
        private string baseAddressMeasurement;
        private string baseAddressReporting;
        private string tfmToken;
        /// <summary>
        /// Built up step by step in the logged-in flow: PostReport sets it, and IsReportCompleted,
        /// GetFileId and GetFileLink each append to it, so those steps must run in that order.
        /// </summary>
        private string requestUri;
        private string xApiKeyValue;

        /// <summary>
        /// Created by SetupHttpClients and disposed and nulled by PostReportAction;
        /// measurementClient stays null on the anonymous path.
        /// </summary>
        private HttpClient reportingClient;
        private HttpClient measurementClient;
        /// <summary>
        /// Set to true only when the flow catches an OperationCanceledException.
        /// </summary>
        public bool IsReportCancelled { get; set; }

        /// <summary>
        /// A non-empty value is the only condition for publishing OnPdfReportGenerated.
        /// </summary>
        public string ReportLink { get; set; }

        /// <summary>
        /// Holds the message of the last exception caught by the flow, with a cancellation suffix
        /// added when the report was cancelled.
        /// </summary>
        public string ErrorMessage { get; set; }

        public ReportService(ApplicationStates appStates, IMessageHub messageHub,
            IOpmJsonConverter opmJsonConverter, IOffJobResultService offJobResultService,
            ITestFlowResultService testFlowResultService, IUrlSessionHandlerService urlSessionHandlerService)
        {
            this.messageHub = messageHub;
            this.appStates = appStates;
            this.offJobResultService = offJobResultService;
            this.opmJsonConverter = opmJsonConverter;
            this.testFlowResultService = testFlowResultService;
            this.urlSessionHandlerService = urlSessionHandlerService;
        }

        /// <summary>
        /// Returns as soon as the flow has started; callers learn the result from the hub events
        /// and from the three public properties.
        /// </summary>
        public void GeneratePdfReport(MeasureCore currentMeasure, CancellationToken token)
        {
            // Clearing these first stops a link left over from an earlier report from producing a
            // Generated event for this one.
            IsReportCancelled = false;
            ReportLink = string.Empty;
            ErrorMessage = string.Empty;

            // A token that is already cancelled gets no callback; the token is still passed to
            // every request, which then throws OperationCanceledException, and the flow records
            // that.
            if (!token.IsCancellationRequested) {
                token.Register(() => CancelHttpRequest());
            }

            // When validation fails, no clients are built. ReportLink was just cleared, so the
            // failure event is published.
            if (ValidateServerInformation()) {
                SetupHttpClients();

                // ContinueWith runs whatever state the flow task ends in. Both flow methods catch
                // all exceptions, so disposal and publishing follow every report.
                GeneratePdfReportViaWeb(currentMeasure, token).ContinueWith(PostReportAction);
            }
            else {
                PublishReportStatus();
            }
        }

        /// <summary>
        /// Only ReportLink is checked. A cancelled or erroring report has an empty link and
        /// therefore publishes OnPdfReportFailed.
        /// </summary>
        private void PublishReportStatus()
        {
            if (string.IsNullOrEmpty(ReportLink)) {
                messageHub.Publish<OnPdfReportFailed>(new OnPdfReportFailed());
            } else {
                messageHub.Publish<OnPdfReportGenerated>(new OnPdfReportGenerated());
            }
        }

        /// <summary>
        /// The task argument is not inspected. Clients are disposed before the event goes out, so
        /// handlers run after the HTTP resources are released.
        /// </summary>
        private void PostReportAction(Task obj)
        {
            DisposeHttpClients();

            PublishReportStatus();
        }

        /// <summary>
        /// Example: a stored token "abc" becomes "Bearer abc", and an empty stored token leaves
        /// tfmToken empty, which means anonymous mode.
        /// </summary>
        private void PopulateTfmToken()
        {
            tfmToken = string.IsNullOrEmpty(appStates.TestFlowHandle.TestFlowAuthenticationToken) ? string.Empty
                : BEARER + appStates.TestFlowHandle.TestFlowAuthenticationToken;
        }

        /// <summary>
        /// The measurement server address is only read when a token exists; otherwise the field is
        /// empty.
        /// </summary>
        private void PopulateMeasurementServerUrl()
        {
            baseAddressMeasurement = string.IsNullOrEmpty(tfmToken) ? string.Empty :
                appStates.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.TAndMMeasurementServerAddress);
        }

        private void PopulateReportingServerUrl()
        {
            // Without a token, the address comes from the environment name, for example "qa"
            // selects the QA constant. With a token, the reporting address comes from appStates
            // instead.
            baseAddressReporting = string.IsNullOrEmpty(tfmToken) ? SelectRightUrl(appStates.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.EnvironmentName))
                : appStates.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.TAndMReportingServerAddress);
        }

        /// <summary>
        /// Comparison ignores case, so "Prod", "PROD" and "prod" all match. An empty or
        /// unrecognised name returns an empty string, which makes IsValidReportingServer fail.
        /// </summary>
        private static string SelectRightUrl(string tfmEnvironmentName)
        {
            string url = string.Empty;

            if (string.IsNullOrEmpty(tfmEnvironmentName)) {
                url = string.Empty;
            }
            else if (string.Compare(tfmEnvironmentName, KEY_PROD, StringComparison.InvariantCultureIgnoreCase) == 0) {
                url = REPORTING_SERVER_PROD;
            }
            else if (string.Compare(tfmEnvironmentName, KEY_QA, StringComparison.InvariantCultureIgnoreCase) == 0) {
                url = REPORTING_SERVER_QA;
            }
            else if (string.Compare(tfmEnvironmentName, KEY_DEV, StringComparison.InvariantCultureIgnoreCase) == 0) {
                url = REPORTING_SERVER_DEV;
            }

            return url;
        }

        /// <summary>
        /// The API key is only needed on the anonymous path; with a token, the field is cleared.
        /// </summary>
        private void PopulateXApiKey()
        {
            xApiKeyValue = string.IsNullOrEmpty(tfmToken) ? SelectRightApiKey(appStates.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.EnvironmentName))
                : string.Empty;
        }
        
        /// <summary>
        /// Uses the same case-insensitive matching as SelectRightUrl; an unrecognised environment
        /// yields an empty key.
        /// </summary>
        private static string SelectRightApiKey(string tfmEnvironmentName)
        {
            string key = string.Empty;

            if (string.IsNullOrEmpty(tfmEnvironmentName)) {
                key = string.Empty;
            }
            else if (string.Compare(tfmEnvironmentName, KEY_PROD, StringComparison.InvariantCultureIgnoreCase) == 0) {
                key = X_API_KEY_VALUE_PROD;
            }
            else if (string.Compare(tfmEnvironmentName, KEY_QA, StringComparison.InvariantCultureIgnoreCase) == 0) {
                key = X_API_KEY_VALUE_QA;
            }
            else if (string.Compare(tfmEnvironmentName, KEY_DEV, StringComparison.InvariantCultureIgnoreCase) == 0) {
                key = X_API_KEY_VALUE_DEV;
            }

            return key;
        }

        /// <summary>
        /// The token must be populated first, because the three Populate calls after it branch on
        /// whether tfmToken is empty.
        /// </summary>
        private bool ValidateServerInformation()
        {
            PopulateTfmToken();
            PopulateMeasurementServerUrl();
            PopulateReportingServerUrl();
            PopulateXApiKey();

            return IsValidMeasurementServer() && IsValidReportingServer() && IsValidAuthToken();
        }

        /// <summary>
        /// A measurement server address is required only in Onjob mode; every other mode passes
        /// this check.
        /// </summary>
        private bool IsValidMeasurementServer()
        {
            return appStates.AppMode != ApplicationStates.ApplicationMode.Onjob ||
                   !string.IsNullOrEmpty(baseAddressMeasurement);
        }

        private bool IsValidReportingServer()
        {
            return !string.IsNullOrEmpty(baseAddressReporting);
        }

        /// <summary>
        /// Since &amp;&amp; binds tighter than ||, this reads as Offjob, or Onjob with a token. Any
        /// other mode fails, and Onjob without a token fails, so Onjob reports always take the
        /// logged-in path.
        /// </summary>
        private bool IsValidAuthToken()
        {
            return appStates.AppMode == ApplicationStates.ApplicationMode.Offjob ||
                   appStates.AppMode == ApplicationStates.ApplicationMode.Onjob && !string.IsNullOrEmpty(tfmToken);
        }

        private void SetupHttpClients()
        {
            SetupMeasurementClient();
            SetupReportingClient();
        }

        /// <summary>
        /// Without a token, no measurement client is built, because only the logged-in flow calls
        /// the measurement server.
        /// </summary>
        private void SetupMeasurementClient()
        {
            if (string.IsNullOrEmpty(tfmToken)) {
                return;
            }

            measurementClient = urlSessionHandlerService.BuildMeasurementClient(baseAddressMeasurement, MAX_CONTENT_BUFFER);
            measurementClient.DefaultRequestHeaders.Add(ACCEPT, ACCEPT_TYPE_JSON);
            measurementClient.DefaultRequestHeaders.Add(AUTHORIZATION, tfmToken);
        }

        /// <summary>
        /// Exactly one credential header is added: x-api-key when there is no token, and the bearer
        /// authorization header when there is one.
        /// </summary>
        private void SetupReportingClient()
        {
            reportingClient = urlSessionHandlerService.BuildReportingClient(baseAddressReporting, MAX_CONTENT_BUFFER);
            reportingClient.DefaultRequestHeaders.Add(ACCEPT, ACCEPT_TYPE_JSON);

            if (string.IsNullOrEmpty(tfmToken)) {
                reportingClient.DefaultRequestHeaders.Add(X_API_KEY, xApiKeyValue);
            }
            else {
                reportingClient.DefaultRequestHeaders.Add(AUTHORIZATION, tfmToken);
            }
        }

        /// <summary>
        /// Nulling the fields after disposal lets a later cancellation callback skip them through
        /// the null-conditional calls in CancelHttpRequest.
        /// </summary>
        private void DisposeHttpClients()
        {
            urlSessionHandlerService.ResetNsUrlHandlers();
            
            if (reportingClient != null) {
                reportingClient.Dispose();
                reportingClient = null;
            }

            if (measurementClient != null) {
                measurementClient.Dispose();
                measurementClient = null;
            }
        }

        /// <summary>
        /// Runs from the token registration and may fire while a request is in flight, which makes
        /// that request throw OperationCanceledException.
        /// </summary>
        private void CancelHttpRequest()
        {
            measurementClient?.CancelPendingRequests();
            reportingClient?.CancelPendingRequests();
        }

        /// <summary>
        /// Walks the current test's property chain and returns an empty string if any link is null;
        /// GetMeasurement treats that empty string as "nothing to look up".
        /// </summary>
        private string GetTfsResultId()
        {
            if (testFlowResultService.CurrentTest == null || (testFlowResultService.CurrentTest.TestInfo == null) ||
                (testFlowResultService.CurrentTest.TestInfo.TestProperties == null) ||
                (testFlowResultService.CurrentTest.TestInfo.TestProperties.Results == null) ||
                string.IsNullOrEmpty(testFlowResultService.CurrentTest.TestInfo.TestProperties.Results.TfsResultId.ToString())) {
                return string.Empty;
            }

            return testFlowResultService.CurrentTest.TestInfo.TestProperties.Results.TfsResultId.ToString();
        }

        /// <summary>
        /// Onjob always reports in the dBm unit from resources. Other modes read the
        /// "CurrentPowerUnit" application property, and a missing key throws into the flow's catch.
        /// </summary>
        private string GetPowerUnit()
        {
            return appStates.AppMode == ApplicationStates.ApplicationMode.Onjob ? Resources.Resources.dBmUnit :
                Xamarin.Forms.Application.Current.Properties["CurrentPowerUnit"].ToString();
        }

        /// <summary>
        /// The same emptiness test on tfmToken that chose the headers and addresses also chooses
        /// the flow here.
        /// </summary>
        private async Task GeneratePdfReportViaWeb(MeasureCore currentMeasure, CancellationToken token)
        {
            if (string.IsNullOrEmpty(tfmToken)) {
                await GeneratePdfReportWithoutLogin(currentMeasure, token);
            }
            else {
                await GeneratePdfReportWithLogin(currentMeasure, token);
            }
        }

        /// <summary>
        /// Each step feeds the next: a result id, then a template id, then a report id, then a file
        /// id, then the link. An empty value makes the next step throw ArgumentNullException, which
        /// ends up in ErrorMessage.
        /// </summary>
        private async Task GeneratePdfReportWithLogin(MeasureCore currentMeasure, CancellationToken token)
        {
            try {
                string templateId;
                string reportIdResponse;

                // Offjob uploads the measurement to get a new result id; Onjob looks up an
                // existing result by the current test's TFS result id.
                var resultId = (appStates.AppMode == ApplicationStates.ApplicationMode.Offjob)
                    ? await PostMeasurement(currentMeasure, token)
                    : await GetMeasurement(token);

                templateId = await GetTemplateId(currentMeasure, resultId, token);
                reportIdResponse = await PostReport(resultId, templateId, token);

                // IsReportCompleted blocks this thread while it polls; the file is only requested
                // once the server reports Completed.
                if (IsReportCompleted(reportIdResponse, token)) {
                    var fileId = await GetFileId(token);
                    ReportLink = await GetFileLink(currentMeasure, fileId, token);
                }
                
            }
            catch (OperationCanceledException exceptionCanceled) {
                ErrorMessage = exceptionCanceled.Message + string.Format(TASK_CANCELLED_MESSAGE, nameof(GeneratePdfReportWithLogin));
                IsReportCancelled = true;
            }
            catch (Exception exception) {
                ErrorMessage = exception.Message;
            }
        }

        private async Task GeneratePdfReportWithoutLogin(MeasureCore currentMeasure, CancellationToken cancellationToken)
        {
            try {
                // A measurement that is neither Loss nor Power gives an empty template name, which
                // is still sent.
                var templateName = GetAnonymousTemplateName(currentMeasure);
                var reportToken = await PostReportForToken(currentMeasure, templateName, cancellationToken);

                ReportLink = GetReportUsingToken(currentMeasure, reportToken, cancellationToken);
            }
            catch (OperationCanceledException exceptionCanceled) {
                ErrorMessage = exceptionCanceled.Message + string.Format(TASK_CANCELLED_MESSAGE, nameof(GeneratePdfReportWithoutLogin));
                IsReportCancelled = true;
            }
            catch (Exception exception) {
                ErrorMessage = exception.Message;
            }
        }
        
        /// <summary>
        /// Returns the server's report token, or an empty string when the post fails or the body
        /// does not deserialize; GetReportUsingToken throws on an empty token.
        /// </summary>
        private async Task<string> PostReportForToken(MeasureCore currentMeasure, string templateName, CancellationToken cancellationToken)
        {
            var reportToken = string.Empty;

            //Send device informations + model data            
            var deviceInfo = JObject.Parse(opmJsonConverter.ConvertToBriefInfo(currentMeasure, offJobResultService.Session.DeviceInformation.Serial, 
                                                                               Convert.ToString(offJobResultService.Session.DeviceInformation.Uuid)));

            var timeZoneProvider = Factory.IocInstance.Get<ITimeZoneService>();
            var cultureInfo = CultureInfo.CurrentUICulture;
            var reportModel = new ReportModelForToken
            {
                Name = currentMeasure.ReportName,
                TemplateName = templateName,
                Parameters =
                {
                    TimeZone = timeZoneProvider.GetTimezoneInfo(),
                    PowerUnit = GetPowerUnit(),
                    Locale = cultureInfo.Name.ToLower()
                }
            };

            // Serialising the report model and merging it adds its name, template and parameters
            // to the device-info JSON, so the post sends a single object.
            var testModel = JObject.Parse(JsonConvert.SerializeObject(reportModel));
            deviceInfo.Merge(testModel);

            // The body is JSON but is labelled text/plain, as PostReport also does.
            var content = new StringContent(deviceInfo.ToString(), Encoding.UTF8, CONTENT_TYPE_TEXT);

            // Posts to the base address itself, with no relative path added.
            var responseMessage = await reportingClient.PostAsync(new Uri(baseAddressReporting), content, cancellationToken);

            if (responseMessage != null && responseMessage.IsSuccessStatusCode) {
                var reportResponse = JsonConvert.DeserializeObject<ReportResponseWithToken>(await responseMessage.Content.ReadAsStringAsync());

                if (reportResponse != null) {
                    reportToken = reportResponse.Token;
                }
            }

            return reportToken;
        }

        /// <summary>
        /// Example: for token "abc" and ReportName "R1", the polled URI is the reporting base
        /// address followed by "/abc?name=R1.pdf".
        /// </summary>
        private string GetReportUsingToken(MeasureCore currentMeasure, string reportToken, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(reportToken)) {
                throw new ArgumentNullException(string.Format(NULL_ARGUMENT_MESSAGE, "GetReportUsingToken", nameof(reportToken)));
            }

            var fileLink = string.Empty;

            var tokenUri = new Uri(baseAddressReporting + @"/" + reportToken + string.Format(TOKEN_LINK, currentMeasure.ReportName));

            // Same polling pattern as IsReportCompleted: Completed yields the link, Failed ends
            // with an empty link, and any other outcome repeats. The task is cancelled when the
            // wait below times out.
            var pollSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var task = Task.Run(async () =>
            {
                while(true) {
                    var responseMessageTask = await reportingClient.GetAsync(tokenUri, pollSource.Token);
                    
                    if ((responseMessageTask != null) && (responseMessageTask.IsSuccessStatusCode)) {
                        var reportResponse = JsonConvert.DeserializeObject<ReportResponseWithLink>(await responseMessageTask.Content.ReadAsStringAsync());

                        // Status strings are compared with exact, case-sensitive equality against
                        // "Completed" and "Failed".
                        if (reportResponse.Status == STATUS_COMPLETED) {
                            fileLink = reportResponse.Link;
                            break;
                        }

                        if (reportResponse.Status == STATUS_FAILED) {
                            break;
                        }

                    }

                    Thread.Sleep(TIMEOUT_PDF_GENERATION_IN_MILLISECONDS);
                }
            });

            // After a timeout, fileLink is still empty and is returned, so the report is published
            // as failed.
            if (!Task.WaitAll(new[] { task }, TOTAL_TIMEOUT_FOR_PDF_GENERATION_IN_MILLISECONDS, cancellationToken)) {
                pollSource.Cancel();
            }

            return fileLink;
        }

        /// <summary>
        /// Offjob path: converts the measurement together with the session device's serial and Uuid
        /// into JSON and posts it; the returned Id becomes the result id.
        /// </summary>
        private async Task<string> PostMeasurement(MeasureCore currentMeasure, CancellationToken token)
        {
            string resultId;
            const string postMethod = "application/json";

            var content = new StringContent(opmJsonConverter.Convert(currentMeasure, 
                                                                     offJobResultService.Session.DeviceInformation.Serial, 
                                                                     Convert.ToString(offJobResultService.Session.DeviceInformation.Uuid)), 
                                                                     Encoding.UTF8, postMethod);

            resultId = string.Empty;
            // The value set here is overwritten later by GetTemplateId and PostReport before
            // anything is appended to it.
            requestUri = URI_POST_MEASUREMENT;
            HttpResponseMessage responseMessage = await measurementClient.PostAsync(requestUri, content, token);

            if ((responseMessage != null) && (responseMessage.IsSuccessStatusCode)) {
                var infoResponse = JsonConvert.DeserializeObject<MeasurementInfoResponse>(await responseMessage.Content.ReadAsStringAsync());

                if (infoResponse != null) {
                    resultId = infoResponse.Id;
                }
            }

            return resultId;
        }

        /// <summary>
        /// Without a TFS result id, no request is sent and the empty result id makes GetTemplateId
        /// throw.
        /// </summary>
        private async Task<string> GetMeasurement(CancellationToken token)
        {
            var resultId = string.Empty;
            var tfsResultId = GetTfsResultId();

            if (string.IsNullOrEmpty(tfsResultId)) {
                return resultId;
            }

            requestUri = string.Format(URI_GET_MEASUREMENT, tfsResultId);
            HttpResponseMessage responseMessage = await measurementClient.GetAsync(requestUri, token);

            if ((responseMessage != null) && (responseMessage.IsSuccessStatusCode)) {
                var infoResponse = JsonConvert.DeserializeObject<GetResultsModel>(await responseMessage.Content.ReadAsStringAsync());

                // When several results match the filter, the first one is used.
                if (infoResponse != null && infoResponse.Results != null && infoResponse.Results.Count > 0) {
                    resultId = infoResponse.Results[0].ResultId;
                }
            }

            return resultId;
        }

        /// <summary>
        /// Picks the template from the first measurement's type. A null OpmMeasurement gives an
        /// empty name, while an empty Measurements list throws on index 0 and the caller's catch
        /// records it.
        /// </summary>
        private static string GetAnonymousTemplateName(MeasureCore measureCore)
        {
            var templateName = string.Empty;

            if ((measureCore.OpmMeasurement?.Measurements[0]?.Type) == MeasurementType.Loss) {
                templateName = ANONYMOUS_TEMPLATE_NAME_LOSS;
            }

            else if ((measureCore.OpmMeasurement?.Measurements[0]?.Type) == MeasurementType.Power) {
                templateName = ANONYMOUS_TEMPLATE_NAME_POWER;
            }

            return templateName;
        }

        /// <summary>
        /// Looks up the single-category template for the measurement's sub-type; an unknown type
        /// queries with an empty sub-type.
        /// </summary>
        private async Task<string> GetTemplateId(MeasureCore measureCore, string resultId, CancellationToken token)
        {
            if (string.IsNullOrEmpty(resultId)) {
                throw new ArgumentNullException(string.Format(NULL_ARGUMENT_MESSAGE, "GetTemplateId", "resultId"));
            }

            var templateId = string.Empty;
            var subtype = string.Empty;

            if (measureCore?.OpmMeasurement?.Measurements[0]?.Type == MeasurementType.Loss) {
                subtype = OPM_SUB_TYPE_LOSS;
            }
            else if (measureCore?.OpmMeasurement?.Measurements[0]?.Type == MeasurementType.Power) {
                subtype = OPM_SUB_TYPE_POWER;
            }

            requestUri = string.Format(URI_GET_TEMPLATE, subtype);
            var responseMessage = await reportingClient.GetAsync(requestUri, token);

            if (responseMessage != null && responseMessage.IsSuccessStatusCode) {
                var infoResponse = JsonConvert.DeserializeObject<TemplateResponseModel>(await responseMessage.Content.ReadAsStringAsync());

                // Only a response with exactly one template is accepted; zero or several matches
                // leave templateId empty, and PostReport then throws.
                if (infoResponse != null && infoResponse.Count == 1) {
                    templateId = infoResponse.Templates[0].TemplateId;
                }
            }

            return templateId;
        }

        /// <summary>
        /// Posts a report request that links the result id and template id with time zone, power
        /// unit and lower-cased locale, and returns the report id from the response.
        /// </summary>
        private async Task<string> PostReport(string resultId, string templateId, CancellationToken token)
        {
            if (string.IsNullOrEmpty(templateId)) {
                throw new ArgumentNullException(string.Format(NULL_ARGUMENT_MESSAGE, "PostReport", "templateId"));
            }

            var reportId = string.Empty;

            var timeZoneProvider = Factory.IocInstance.Get<ITimeZoneService>();
            var cultureInfo = CultureInfo.CurrentUICulture;
            var reportModel = new ReportModel();

            reportModel.Results[0] = resultId;
            reportModel.Parameters.TimeZone = timeZoneProvider.GetTimezoneInfo();
            reportModel.Parameters.PowerUnit = GetPowerUnit();
            reportModel.Parameters.TemplateId = templateId;
            // Example: the culture "en-US" is sent as "en-us".
            reportModel.Parameters.Locale = cultureInfo.Name.ToLower();

            var content = new StringContent(JsonConvert.SerializeObject(reportModel), Encoding.UTF8, CONTENT_TYPE_TEXT);

            // This is the base for the appends that follow. With report id "r9", file id "f3" and
            // report name "R1", it grows from "/reporting/reports" to "/reporting/reports/r9",
            // then to "/reporting/reports/r9/files", and finally to
            // "/reporting/reports/r9/files/f3/link?name=R1.pdf".
            requestUri = URI_POST_REPORTS;

            var responseMessage = await reportingClient.PostAsync(requestUri, content, token);

            if (responseMessage != null && responseMessage.IsSuccessStatusCode) {
                var responseString = await responseMessage.Content.ReadAsStringAsync();
                var responseModel = JsonConvert.DeserializeObject<ReportModelBase>(responseString);
                
                if (responseModel != null) {
                    reportId = responseModel.ReportId;
                }
            }

            return reportId;
        }

        /// <summary>
        /// Returns true only when a poll sees Completed. Failed, or a timeout, returns false, and
        /// the caller then leaves ReportLink empty.
        /// </summary>
        private bool IsReportCompleted(string reportId, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(reportId)) {
                throw new ArgumentNullException(string.Format(NULL_ARGUMENT_MESSAGE, "IsReportCompleted", nameof(reportId)));
            }

            var isReportId = false;
            // Appends to the value PostReport left, which gives the report's own resource path.
            requestUri += @"/" + reportId;

            // The loop has no exit of its own when a response is unsuccessful or the status is
            // neither Completed nor Failed. It only ends on those two statuses, when a request
            // throws, or when the wait below times out and cancels it; each retry waits 500 ms.
            var pollSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var task = Task.Run(async () =>
            {
                while (true) {
                    var responseMessageTask = await reportingClient.GetAsync(requestUri, pollSource.Token);

                    if ((responseMessageTask != null) && (responseMessageTask.IsSuccessStatusCode)) {
                        var reportResponse = JsonConvert.DeserializeObject<ReportResponseWithLink>(await responseMessageTask.Content.ReadAsStringAsync());

                        // isReportId is written from the polling task and read after WaitAll
                        // returns, so the read comes after the task's write.
                        if (reportResponse.Status == STATUS_COMPLETED) {
                            isReportId = true;
                            break;
                        }

                        if (reportResponse.Status == STATUS_FAILED) {
                            break;
                        }

                    }

                    Thread.Sleep(TIMEOUT_PDF_GENERATION_IN_MILLISECONDS);
                }
            });

            // This blocks the calling thread for up to 60000 ms. A timeout cancels the polling
            // task, and the method then returns false.
            // A cancelled token makes WaitAll throw OperationCanceledException, which the caller
            // records as a cancellation.
            if (!Task.WaitAll(new[] { task }, TOTAL_TIMEOUT_FOR_PDF_GENERATION_IN_MILLISECONDS, cancellationToken)) {
                pollSource.Cancel();
            }

            return isReportId;
        }

        /// <summary>
        /// Lists the report's files and returns the id of the first one whose extension is .pdf in
        /// any case; for example, "out.PDF" matches.
        /// </summary>
        private async Task<string> GetFileId(CancellationToken token)
        {
            var fileId = string.Empty;

            // Turns the report path into its files collection; GetFileLink then appends to this
            // value.
            requestUri += @"/files";
            var responseMessage = await reportingClient.GetAsync(requestUri, token);

            if (responseMessage != null && responseMessage.IsSuccessStatusCode) {
                var infoResponse = JsonConvert.DeserializeObject<System.Collections.Generic.List<Model.ReportFileId>>(await responseMessage.Content.ReadAsStringAsync());

                // When no file has a .pdf extension, fileId stays empty and GetFileLink throws.
                if (infoResponse != null && infoResponse.Count > 0) {
                    foreach (var file in infoResponse) {
                        if (string.Equals(Path.GetExtension(file.Name), FILE_TYPE, StringComparison.OrdinalIgnoreCase)) {
                            fileId = file.FileId;
                            break;
                        }
                    }
                }
            }

            return fileId;
        }

        /// <summary>
        /// Requests a download link for the chosen file, naming it after the report; the link
        /// returned becomes ReportLink.
        /// </summary>
        private async Task<string> GetFileLink(MeasureCore currentMeasure, string fileId, CancellationToken token)
        {
            if (string.IsNullOrEmpty(fileId)) {
                throw new ArgumentNullException(string.Format(NULL_ARGUMENT_MESSAGE, "GetFileLink", "fileId"));
            }

            var fileLink = string.Empty;

            // Example: file id "f3" with ReportName "R1" appends "/f3/link?name=R1.pdf" to the
            // files path.
            requestUri += @"/" + fileId + @"/" + string.Format(LINK, currentMeasure.ReportName);
            var responseMessage = await reportingClient.GetAsync(requestUri, token);

            if (responseMessage != null && responseMessage.IsSuccessStatusCode) {
                var infoResponse = JsonConvert.DeserializeObject<ReportFileLink>(await responseMessage.Content.ReadAsStringAsync());

                if (infoResponse != null) {
                    fileLink = infoResponse.Link;
                }
            }

            return fileLink;
        }
    }
}
