/*
 * Produces a PDF report for a job through a measurement server and a reporting server, and exposes
 * a link to it. GenerateReportAsync reads the bearer token and addresses, creates one client per
 * server, runs GeneratePdfReportViaWeb and disposes the clients, then raises OnReportGenerated or
 * OnReportFailed unless IsReportCancelled is set. The pipeline gathers OLX tests with results and
 * maps their results to server result ids in batched queries. It then finds the template, posts
 * the report, polls its status, finds the PDF file and fetches its link. The later reporting calls
 * share requestUri, each extending the path the previous one left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Extensions;
using Ralsanex.TestFlowNG.ViewModels.Reports;
using Ralsanex.TestFlowNG.ViewModels.Services;
using Newtonsoft.Json;
using NetHttpClient = System.Net.Http.HttpClient;

namespace Ralsanex.TestFlowNGMobile.App.Services
{
    /// <summary>
    /// Generates Test Analysis Reports.
    /// </summary>
    public class ReportService
    {
        private const string accept = "accept";
        private const string acceptTypeJson = "application/json";
        private const string contentTypeText = "text/plain";
        private const string authorization = "authorization";
        /// <summary>
        /// Fixed query for the template list; GetTemplateId still matches each returned name
        /// against filter.
        /// </summary>
        private const string uriGetTemplate = "/reporting/templates?$filter = name eq 'SummaryOlxFaultXplorerTemplate.xlsx'&type='Standard'";
        private const string uriGetMeasurement = "/api/results?$select=resultid,metadata&$filter=";
        /// <summary>
        /// Each result id becomes one OR clause; GetSortedResultList strips the trailing " or "
        /// after the last clause.
        /// </summary>
        private const string formatResult = "(metadata/resultid eq '{0}') or ";
        private const string uriPostReports = "/reporting/reports";
        private const string nullArgumentMessage = "{0} : {1} is NULL";
        private const string statusCompleted = "Completed";
        private const string statusFailed = "Failed";
        private const string bearer = "Bearer ";
        private const string files = "files";
        /// <summary>
        /// Final segment of the link request; the job name fills the placeholder, so job "Site7"
        /// asks for "link?name=Site7.pdf".
        /// </summary>
        private const string link = "link?name={0}.pdf";
        private const string filter = "SummaryOlxFaultXplorerTemplate.xlsx";
        private const string fileType = ".pdf";
        private const string OLXTestCategory = "OLX";
        /// <summary>
        /// A response body above 256000 bytes fails to buffer, which surfaces as an exception
        /// caught in GeneratePdfReportViaWeb.
        /// </summary>
        private const int maxContentBuffer = 256000;  //256k
        /// <summary>
        /// Slot size handed to DivideIntoSlots, which bounds how many tests one measurement query
        /// covers.
        /// </summary>
        private const int maxResultsInBatchProcess = 50;
        /// <summary>
        /// Cap on tests per report; more qualifying tests than this set IsLargeReport, and the
        /// tests beyond the cap are dropped.
        /// </summary>
        private const int maxResultSupported = 250;
        /// <summary>
        /// Distance unit sent with the report: a metric preference gives km, otherwise kft.
        /// </summary>
        private const string unitMeter = "km";
        private const string unitFeet = "kft";

        private readonly ServerConfigurationService configurationService;  // Used to obtain the TestFlowManager server addresses.
        private readonly IUserAuthentication authentication;   // Used to log into the TestFlowManager server.
        private readonly LocalCultureInfoService localCultureInfoService;   //  Used to generate the report local.
        private readonly IUserPreferences userPreferences;  // Used to obtain the user preferences such as unit.

        /// <summary>
        /// Neither event carries data, so the outcome has to be read from ReportLink and
        /// ErrorDialogMessage.
        /// </summary>
        public event ReportGeneratedEventHandler OnReportGenerated;
        public event ReportFailedEventHandler OnReportFailed;

        /// <summary>
        /// Per-run state filled by ValidateServerInformation, SetupHttpClients and the request
        /// steps; requestUri grows segment by segment across the reporting calls.
        /// </summary>
        private string baseAddressMeasurement;
        private string baseAddressReporting;
        private string tfmToken;
        private string requestUri;
        /// <summary>
        /// These clients exist only between SetupHttpClients and DisposeHttpClients and are null
        /// otherwise, which CancelHttpRequest tolerates.
        /// </summary>
        private NetHttpClient reportingClient;
        private NetHttpClient measurementClient;

        /// <summary>
        /// Reset to false at the start of each run and not set elsewhere in this class; when it is
        /// true at the end of a run, neither event is raised.
        /// </summary>
        public bool IsReportCancelled { get; set; }
        /// <summary>
        /// Set by GetResultsList when the qualifying tests exceed maxResultSupported;
        /// GeneratePdfReportViaWeb then trims the result ids to that cap.
        /// </summary>
        public bool IsLargeReport { get; set; }

        /// <summary>
        /// Empty until a run produces a link; whether it is empty decides which event
        /// GenerateReportAsync raises.
        /// </summary>
        public string ReportLink { get; private set; }
        /// <summary>
        /// Starts as ReportFailed; GeneratePdfReportViaWeb overwrites it for a job with no tests,
        /// no OLX category or no result ids, and it is not reset between runs.
        /// </summary>
        public DialogMessage ErrorDialogMessage { get; private set; }

        public ReportService(ServerConfigurationService configService, IUserAuthentication userAuthentication,
                                LocalCultureInfoService localCultInfoService, IUserPreferences userPreference)
        {
            configurationService = configService;
            authentication = userAuthentication;
            localCultureInfoService = localCultInfoService;
            userPreferences = userPreference;
            ErrorDialogMessage = DialogMessage.ReportFailed;
        }

        /// <summary>
        /// Runs one report attempt end to end; failures inside GeneratePdfReportViaWeb do not throw
        /// out of here but end as an empty ReportLink and OnReportFailed.
        /// </summary>
        public async Task GenerateReportAsync(IJob selectedJob, string jobName, System.Threading.CancellationToken token)
        {
            IsReportCancelled = false;
            ReportLink = string.Empty;

            // The registration cancels in-flight requests on both clients when the token fires; an
            // already cancelled token is not registered, and the token passed to each request
            // stops it instead.
            if (!token.IsCancellationRequested)
            {
                token.Register(CancelHttpRequest);
            }

            // When validation fails, no request is made, ReportLink stays empty, and
            // OnReportFailed is raised unless the run was cancelled.
            if (ValidateServerInformation())
            {
                SetupHttpClients();
                await GeneratePdfReportViaWeb(selectedJob, jobName, token);
                // Reached after every pipeline run, because GeneratePdfReportViaWeb catches all
                // exceptions.
                DisposeHttpClients();
            }

            if (!IsReportCancelled)
            {
                if (!string.IsNullOrEmpty(ReportLink))
                {
                    OnReportGenerated?.Invoke();
                }
                else
                {
                    OnReportFailed?.Invoke();
                }
            }
        }

        private bool ValidateServerInformation()
        {
            // The token is prefixed with the bearer scheme; with no logged-in user, the header
            // value is just the prefix.
            tfmToken = bearer + (authentication.CurrentLoginUser != null ? authentication.CurrentLoginUser.IAMToken : string.Empty);
            baseAddressMeasurement = configurationService.Current.TMMeasurementServerAddress;
            baseAddressReporting = configurationService.Current.TMReportingServerAddress;

            // Both server addresses must be set before the clients are created in
            // SetupHttpClients.
            return !string.IsNullOrEmpty(tfmToken) && !string.IsNullOrEmpty(baseAddressMeasurement) && !string.IsNullOrEmpty(baseAddressReporting);
        }

        /// <summary>
        /// Both clients send the JSON accept header and the bearer authorization header on every
        /// request. An address that is not an absolute URI makes new Uri throw, and that exception
        /// leaves GenerateReportAsync.
        /// </summary>
        private void SetupHttpClients()
        {
            // Setup and configure measurement client
            measurementClient = new NetHttpClient
            {
                BaseAddress = new Uri(baseAddressMeasurement),
                MaxResponseContentBufferSize = maxContentBuffer
            };
            measurementClient.DefaultRequestHeaders.Add(accept, acceptTypeJson);
            measurementClient.DefaultRequestHeaders.Add(authorization, tfmToken);

            // Setup and configure reporting client
            reportingClient = new NetHttpClient
            {
                BaseAddress = new Uri(baseAddressReporting),
                MaxResponseContentBufferSize = maxContentBuffer
            };
            reportingClient.DefaultRequestHeaders.Add(accept, acceptTypeJson);
            reportingClient.DefaultRequestHeaders.Add(authorization, tfmToken);
        }

        /// <summary>
        /// Clearing the fields after disposal turns a later CancelHttpRequest into a no-op instead
        /// of touching disposed clients.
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
        /// Called through the token registration; cancelled requests make the awaiting step throw,
        /// and GeneratePdfReportViaWeb catches that.
        /// </summary>
        private void CancelHttpRequest()
        {
            reportingClient?.CancelPendingRequests();
            measurementClient?.CancelPendingRequests();
        }

        /// <summary>
        /// Gets the pdf report via web requests.
        /// </summary>
        /// <param name="selectedJob">Selected job.</param>
        /// <param name="jobName">Job name.</param>
        /// <param name="token">Token.</param>
        /// <returns>The pdf report via web.</returns>
        private async Task GeneratePdfReportViaWeb(IJob selectedJob, string jobName, System.Threading.CancellationToken token)
        {
            // Any exception from a step, including the argument checks, failed lookups and
            // cancellation, lands in the catch below.
            try
            {
                if (!selectedJob.Tests.Any())
                {
                    ErrorDialogMessage = DialogMessage.NoResultAvailable;
                    return;
                }

                var resultIds = new List<string>();
                // Only categories whose Type is "OLX" feed the report; a job with none ends with
                // UnsupportedReportError.
                var olxTestCategories = selectedJob.TestCategories.Where(testCategory => testCategory.Type == OLXTestCategory).ToList();
                if (olxTestCategories.Any())
                {
                    var testCategoryId = olxTestCategories.First().ObjectUniqueIdentifier;
                }
                else
                {
                    ErrorDialogMessage = DialogMessage.UnsupportedReportError;
                    return;
                }

                List<List<ITest>> resultsList = GetResultsList(selectedJob, olxTestCategories);

                // Groups are queried one after another, each with its own measurement request, and
                // their ids are appended in group order.
                foreach (var testList in resultsList)
                {
                    List<string> resultList = await GetSortedResultList(testList, token);
                    resultIds.AddRange(resultList);
                }

                if (resultIds.Any())
                {
                    if (IsLargeReport)
                    {
                        // Keeps at most maxResultSupported ids when the job had more qualifying
                        // tests than the cap.
                        resultIds = resultIds.Take(maxResultSupported).ToList();
                    }
                    //Get Template for OLX Fault Xplorer
                    var templateId = await GetTemplateId(resultIds.First(), token);

                    //Get Report Id
                    var reportId = await PostReport(resultIds.ToArray(), templateId, token);
                    // Only a Completed status continues to the file lookup; a Failed status leaves
                    // ReportLink empty.
                    if (await GetReportId(reportId, token))
                    {
                        //Get File Id
                        var fileId = await GetFileId(token);

                        //Get File Link
                        var fileLink = await GetFileLink(fileId, jobName, token);
                        // A non-empty link set here is the only success signal that
                        // GenerateReportAsync checks.
                        ReportLink = fileLink;
                    }
                }
                else
                {
                    // Having no result ids is treated as a connectivity problem: online status
                    // gives NetworkTimeout, offline gives NoNetwork.
                    ErrorDialogMessage = SynchronizationService.Instance.Online ? DialogMessage.NetworkTimeout : DialogMessage.NoNetwork;
                }
            }
            catch (Exception)
            {
                // Exceptions stop here, so the caller sees only an empty ReportLink.
                ReportLink = string.Empty;
            }
        }

        /// <summary>
        /// Collects the OLX-category tests that have at least one result, caps them at
        /// maxResultSupported and splits them with DivideIntoSlots using maxResultsInBatchProcess.
        /// For example, 300 qualifying tests set IsLargeReport and only the first 250 are split,
        /// while 120 tests clear the flag and are split as they are.
        /// </summary>
        private List<List<ITest>> GetResultsList(IJob selectedJob, List<ITestCategory> olxTestCategories)
        {
            List<ITest> tests = new List<ITest>();
            foreach (var olxTestCategory in olxTestCategories)
            {
                // A test matches when its TestCategory equals the category's
                // ObjectUniqueIdentifier; tests with null or empty Results are dropped because
                // later steps read Results.First().
                tests.AddRange(selectedJob.Tests.Where(test => test.TestCategory == olxTestCategory.ObjectUniqueIdentifier).Where(test => test.Results != null && test.Results.Any()).ToList());
            }

            List<List<ITest>> testList = null;
            if (tests.Count > maxResultSupported)
            {
                IsLargeReport = true;
                testList = tests.Take(maxResultSupported).DivideIntoSlots(maxResultsInBatchProcess);
            }
            else
            {
                IsLargeReport = false;
                testList = tests.DivideIntoSlots(maxResultsInBatchProcess);
            }

            return testList;
        }

        /// <summary>
        /// Gets the template id for the OLX Fault Xplorer used by the Report Server to Generate Report from given Result Id.
        /// </summary>
        /// <returns>The template identifier.</returns>
        /// <param name="resultId">Result identifier</param>
        private async Task<string> GetTemplateId(string resultId, System.Threading.CancellationToken token)
        {
            // resultId is only checked for emptiness; the request uses the fixed template query,
            // so any non-empty id yields the same lookup.
            if (string.IsNullOrEmpty(resultId))
            {
                throw new ArgumentNullException(string.Format(nullArgumentMessage, nameof(GetTemplateId), nameof(resultId)));
            }

            string templateId = string.Empty;

            // Overwrites the shared requestUri; PostReport overwrites it again before the
            // path-appending steps.
            requestUri = uriGetTemplate;
            var response = await reportingClient.GetAsync(requestUri, token);
            if (response != null && response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                var templateObject = JsonConvert.DeserializeObject<TemplateResponseModel>(json);
                if (templateObject != null && templateObject.Count > 0)
                {
                    // The first template whose name equals filter wins; no match returns an empty
                    // id, which makes PostReport throw.
                    foreach (var template in templateObject.Templates)
                    {
                        if (template.Name == filter)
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
        /// Gets the measurements from given collective result.
        /// </summary>
        /// <param name="collectiveResult">Collective result</param>
        private async Task<List<Result>> GetMeasurements(string collectiveResult, System.Threading.CancellationToken token)
        {
            GetResultsModel resultsObject = null;

            var response = await measurementClient.GetAsync(collectiveResult, token);
            if (response != null && response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                resultsObject = JsonConvert.DeserializeObject<GetResultsModel>(json);
            }

            // Returns null on a non-success response, which GetSortedResultList does not guard
            // against.
            return resultsObject?.Results;
        }

        /// <summary>
        /// Gets the sorted result list.
        /// </summary>
        /// <returns>The sorted result list.</returns>
        /// <param name="testList">Test list.</param>
        private async Task<List<string>> GetSortedResultList(List<ITest> testList, System.Threading.CancellationToken token)
        {
            var resultList = new List<string>();
            var collectiveResult = new StringBuilder(uriGetMeasurement);
            // Only each test's first result is used; with result ids a and b, the URI ends
            // "$filter=(metadata/resultid eq 'a') or (metadata/resultid eq 'b') or " before
            // trimming.
            foreach (var test in testList)
            {
                var resultId = test.Results.First().ObjectUniqueIdentifier.ToString();
                collectiveResult.AppendFormat(formatResult, resultId);
            }

            //remove extra 4 characters at end
            collectiveResult.Remove(collectiveResult.Length - 4, 4);

            // If the request fails, results is null and the lookup below throws, which ends the
            // run through the caller's catch.
            var results = await GetMeasurements(collectiveResult.ToString(), token);

            foreach (var test in testList)
            {
                // The output keeps the order of testList, not the server's order; each test's
                // result id is matched against Metadata.ResultId and replaced by the server's
                // ResultId, and First throws when a test has no match.
                resultList.Add(results.First(result => result.Metadata.ResultId == test.Results.First().ObjectUniqueIdentifier.ToString()).ResultId);
            }

            return resultList;
        }

        /// <summary>
        /// Posts the report.
        /// </summary>
        /// <returns>The report.</returns>
        /// <param name="resultId">Result identifier.</param>
        /// <param name="templateId">Template identifier.</param>
        private async Task<string> PostReport(string[] resultId, string templateId, System.Threading.CancellationToken token)
        {
            // An empty template id stops the run here by throwing, and the pipeline's catch turns
            // that into an empty ReportLink.
            if (string.IsNullOrEmpty(templateId))
            {
                throw new ArgumentNullException(string.Format(nullArgumentMessage, nameof(PostReport), nameof(templateId)));
            }

            string reportId = string.Empty;

            var requestContent = PrepareStringContent(resultId, templateId);

            // Sets requestUri to the reports path; GetReportId, GetFileId and GetFileLink append
            // to it in that order, building for example
            // "/reporting/reports/R/files/F/link?name=Job.pdf".
            requestUri = uriPostReports;
            var response = await reportingClient.PostAsync(requestUri, requestContent, token);
            if (response != null && response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                var reportObject = JsonConvert.DeserializeObject<ReportResponseModel>(json);
                if (reportObject != null)
                {
                    reportId = reportObject.ReportId;
                }
            }

            return reportId;
        }

        /// <summary>
        /// Serializes the result ids and report parameters as JSON, sent with a text/plain content
        /// type; Array.Copy needs ReportModel's Results to have room for resultId.Length entries.
        /// </summary>
        private StringContent PrepareStringContent(string[] resultId, string templateId)
        {
            var request = new ReportModel(resultId.Length);
            Array.Copy(resultId, request.Results, resultId.Length);
            request.Parameters.TemplateId = templateId;
            request.Parameters.TimeZone = localCultureInfoService.GetFormattedUtc();
            // The user's metric preference picks km, otherwise kft, as the report's distance unit.
            var unit = userPreferences.IsMetricSelected() ? unitMeter : unitFeet;
            request.Parameters.DistanceUnit = unit;
            request.Parameters.Locale = localCultureInfoService.GetCultureName();
            return new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, contentTypeText);
        }

        /// <summary>
        /// Gets the report identifier for the posted report for given Report Id.
        /// </summary>
        /// <returns>The report identifier.</returns>
        /// <param name="reportId">Report identifier.</param>
        private async Task<bool> GetReportId(string reportId, System.Threading.CancellationToken token)
        {
            if (string.IsNullOrEmpty(reportId))
            {
                throw new ArgumentNullException(string.Format(nullArgumentMessage, nameof(GetReportId), nameof(reportId)));
            }

            bool isReportId = false;

            // The report id is appended once, before polling, so each iteration reads the same
            // status URI.
            requestUri = requestUri + "/" + reportId;
            // Non-success responses and statuses other than Completed and Failed repeat the GET at
            // once; apart from those two statuses, only an exception such as cancellation through
            // token leaves the loop.
            while (true)
            {
                var response = await reportingClient.GetAsync(requestUri, token);
                if (response != null)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        var reportObject = JsonConvert.DeserializeObject<ReportResponseModel>(json);
                        if (reportObject != null)
                        {
                            string status = reportObject.Status;
                            if (status == statusCompleted)
                            {
                                isReportId = true;
                                break;
                            }
                            else if (status == statusFailed)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return isReportId;
        }

        /// <summary>
        /// Gets the file identifier for the report for given Report Id.
        /// </summary>
        /// <returns>The file identifier.</returns>
        private async Task<string> GetFileId(System.Threading.CancellationToken token)
        {
            string fileId = string.Empty;
            // Builds on the status URI left by GetReportId to address the report's files
            // collection.
            requestUri = requestUri + "/" + files;
            var response = await reportingClient.GetAsync(requestUri, token);
            if (response != null && response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                var fileObject = JsonConvert.DeserializeObject<List<ReportFileId>>(json);
                if (fileObject != null && fileObject.Count > 0)
                {
                    foreach (var file in fileObject)
                    {
                        // Picks the first file with a .pdf extension, compared case-insensitively
                        // so "Report.PDF" matches; if none matches, fileId stays empty and
                        // GetFileLink throws.
                        if (string.Equals(System.IO.Path.GetExtension(file.Name), fileType, StringComparison.OrdinalIgnoreCase))
                        {
                            fileId = file.FileId;
                            break;
                        }
                    }
                }
            }

            return fileId;
        }

        /// <summary>
        /// Gets the file link for the report file path for the report file id.
        /// </summary>
        /// <returns>The file link.</returns>
        /// <param name="fileId">File identifier.</param>
        private async Task<string> GetFileLink(string fileId, string jobName, System.Threading.CancellationToken token)
        {
            if (string.IsNullOrEmpty(fileId))
            {
                throw new ArgumentNullException(string.Format(nullArgumentMessage, nameof(GetFileLink), nameof(fileId)));
            }

            string fileLink = string.Empty;
            // Appends the file id and the link request for the job name to the files path.
            requestUri = requestUri + "/" + fileId + "/" + string.Format(link, jobName);
            var response = await reportingClient.GetAsync(requestUri, token);
            if (response != null && response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                var linkObject = JsonConvert.DeserializeObject<ReportFileLink>(json);
                if (linkObject != null)
                {
                    fileLink = linkObject.Link;
                }
            }

            return fileLink;
        }
    }

    /// <summary>
    /// Parameterless handlers: the outcome is read from ReportLink and ErrorDialogMessage rather
    /// than passed in.
    /// </summary>
    public delegate void ReportFailedEventHandler();

    public delegate void ReportGeneratedEventHandler();
}
