/*
 * Creates PDF job reports and fetches report templates by talking to two HTTP servers, a
 * measurement server and a reporting server; their addresses and the bearer token are read again
 * on every public call. Each public method checks the settings, creates both HttpClients, runs its
 * requests, disposes the clients and then raises a success or failure event unless
 * IsReportCancelled was set. To make a report, the code either posts a job summary as a new
 * measurement or maps the job's tests to result ids stored on the server, in batches. It then
 * posts a report request, polls its status, finds its PDF file and stores a download link in
 * ReportLink. The shared requestUri field grows one segment per step along that path, so
 * PostReport, GetReportId, GetFileId and GetFileLink must run in that order. Failures show up as
 * an empty ReportLink or template list, and ErrorDialogMessage is set at several of the failure
 * points.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Extensions;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Reports;
using Ralsanex.TestFlowNGMobile.App.Services;
using Newtonsoft.Json;

namespace Ralsanex.TestFlowNG.ViewModels.Services
{
    /// <summary>
    /// Keeps per-report state (job, file name, item limit, request path) in fields that each report
    /// call overwrites, so they are read later in the call chain rather than passed along.
    /// </summary>
    public class ReportService
    {
        private const string ACCEPT = "accept";
        private const string ACCESS_TYPE = "application/json";
        private const string CONTENT_TYPE_TEXT = "text/plain";
        private const string CONTENT_TYPE_JSON = "application/json";
        private const string AUTHORIZATION = "authorization";
        private const string TEMPLATE_QUERY = "measurementType eq '{0}'";
        private const string TEMPLATE_QUERY_JOB = "measurementType eq 'JOB'";
        private const string GET_TEMPLATE_LIST_URI = "/reporting/templates?$filter=";
        /// <summary>
        /// Ends with " and " so GetSortedResultList can append a parenthesised OR group of
        /// result-id clauses. Only results with status Processed are requested, and only their
        /// resultid and metadata fields.
        /// </summary>
        private const string GET_MEASUREMENT_URI = "/api/results?$select=resultid,metadata&$filter=status eq 'Processed' and ";
        private const string URI_POST_MEASUREMENT = "/api/results";
        /// <summary>
        /// Each formatted clause ends in the four characters " or ", which GetSortedResultList
        /// strips from the last clause.
        /// </summary>
        private const string FORMAT_RESULT = "(metadata/resultid eq '{0}') or ";
        private const string POST_REPORTS = "/reporting/reports";
        private const string NULL_ARGUMENT_MESSAGE = "{0} : {1} is NULL";
        private const string STATUS_COMPLETED = "Completed";
        private const string STATUS_FAILED = "Failed";
        private const string STATUS_PROCESSING = "Processing";
        private const string BEARER = "Bearer ";
        private const string FILES = "files";
        private const string LINK = "link?name={0}";
        private const string FILE_TYPE = ".pdf";
        private const string JSON_VERSION = "1.0";
        private const string REPORT_TYPE = "Job";
        private const string GENERIC_TEST_TYPE = "Generic";
        private const string JOB_SUMMARY_TEMPLATE = "SummaryJobTemplate.xlsx";
        private const string JOB_SUMMARY_WITH_RESULTS_TEMPLATE = "SummaryJobTemplateWithResults.xlsx";
        /// <summary>
        /// 256 * 1000 = 256,000 bytes, the largest response body either HttpClient will buffer; a
        /// larger response makes reading it fail.
        /// </summary>
        private const int MAX_CONTENT_BUFFER = 256 * 1000;
        /// <summary>
        /// Slot size handed to DivideIntoSlots; each resulting slot becomes one measurement-server
        /// query in GetSortedResultList.
        /// </summary>
        private const int MAX_RESULTS_IN_BATCH_PROCESS = 50;
        /// <summary>
        /// Distance unit sent with the report; PrepareStringContent picks this one or UNIT_FEET
        /// from IUserPreferences.IsMetricSelected.
        /// </summary>
        private const string UNIT_METER = "km";
        private const string UNIT_FEET = "kft";
        /// <summary>
        /// Remaining percentage reported by FillUpTestsStatsDetails when the job status counts no
        /// verdicts at all.
        /// </summary>
        private const int MAX_PERCENTAGE = 100;
        private readonly ServerConfigurationService configurationService;
        private readonly IUserAuthentication authentication;
        private readonly LocalCultureInfoService localCultureInfoService;
        private readonly IUserPreferences userPreferences;
        private JobViewModel jobViewModel;
        private string baseAddressMeasurement;
        private string baseAddressReporting;
        private string tfmToken;
        /// <summary>
        /// Relative request path shared by PostReport, GetReportId, GetFileId and GetFileLink; each
        /// of the last three appends a segment to what the previous step left.
        /// </summary>
        private string requestUri;
        private string generatedReportFileName;
        private HttpClient reportingClient;
        private HttpClient measurementClient;
        /// <summary>
        /// Set from the template's MaximumNumberOfItems at the start of each report; it caps result
        /// ids, qualifying tests and requested test details.
        /// </summary>
        private int maxSupportedResults;
        /// <summary>
        /// Set by FillUpTestDetails when the test-details lookup returns null, which makes
        /// PostMeasurement skip its POST; GenerateReportAsync clears it.
        /// </summary>
        private bool isTestDetailsNull;
        private readonly TFSApiService tfsApiService;
        /// <summary>
        /// Callers can set this to suppress the success and failure events of both public methods;
        /// each public method clears it when it starts.
        /// </summary>
        public bool IsReportCancelled { get; set; }
        /// <summary>
        /// Set during report generation when the test count exceeds the template's maximum, meaning
        /// the report covers only the first maxSupportedResults items.
        /// </summary>
        public bool IsLargeReport { get; set; }
        public string ReportLink { get; private set; }
        public DialogMessage ErrorDialogMessage { get; private set; }
        public event ReportEventHandler OnReportGenerated;
        public event ReportEventHandler OnReportFailed;
        public event ReportTemplateReceivedEventHandler OnTemplateReceived;
        public event ReportEventHandler OnTemplateFailed;


        public ReportService(ServerConfigurationService configService, IUserAuthentication userAuthentication, LocalCultureInfoService localCultInfoService, IUserPreferences userPreference, TFSApiService tfsApiService)
        {
            configurationService = configService;
            authentication = userAuthentication;
            localCultureInfoService = localCultInfoService;
            userPreferences = userPreference;
            this.tfsApiService = tfsApiService;
            // Default failure reason until a report step chooses a more specific one.
            // GenerateReportAsync does not reset it, so a later call starts from whatever value
            // was last set.
            ErrorDialogMessage = DialogMessage.ReportFailed;
        }

        /// <summary>
        /// jobViewModel and generatedReportFileName are stored first because PrepareStringContent
        /// reads them deep in the call chain. Success is judged only by ReportLink being non-empty
        /// after GeneratePdfReportViaWeb, which catches its own exceptions.
        /// </summary>
        public async Task GenerateReportAsync(JobViewModel selectedJob, ReportTemplate selectedTemplate, CancellationToken token, string reportFileName)
        {
            jobViewModel = selectedJob;
            generatedReportFileName = reportFileName;
            IsReportCancelled = false;
            isTestDetailsNull = false;
            ReportLink = string.Empty;
            if (!token.IsCancellationRequested)
            {
                // The callback cancels pending requests on whichever clients exist when the token
                // fires; after DisposeHttpClients has nulled them, the callback does nothing.
                token.Register(CancelHttpRequest);
            }

            // With missing settings no request is made, ReportLink stays empty and OnReportFailed
            // fires with the current ErrorDialogMessage.
            if (ValidateServerInformation())
            {
                SetupHttpClients();
                await GeneratePdfReportViaWeb(selectedJob, selectedTemplate, token);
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

        /// <summary>
        /// Follows the same lifecycle as GenerateReportAsync, but success means a non-empty
        /// template list rather than a link.
        /// </summary>
        public async Task GetReportTemplateListAsync(List<string> categories, CancellationToken token)
        {
            IsReportCancelled = false;
            ReportLink = string.Empty;
            if (!token.IsCancellationRequested)
            {
                token.Register(CancelHttpRequest);
            }

            List<ReportTemplate> templateList = new List<ReportTemplate>();
            if (ValidateServerInformation())
            {
                SetupHttpClients();

                // Overrides HttpClient's default 100-second timeout for the template lookup only.
                // It must be set before the client sends its first request, which is why it comes
                // right after SetupHttpClients.
                reportingClient.Timeout = TimeSpan.FromSeconds(30);

                templateList = await GetTemplateList(categories, token);
                DisposeHttpClients();
            }

            if (!IsReportCancelled)
            {
                if (templateList.Any())
                {
                    OnTemplateReceived?.Invoke(templateList);
                }
                else
                {
                    OnTemplateFailed?.Invoke();
                }
            }
        }

        /// <summary>
        /// Reads the token and both addresses into fields on every call, so a change of login or
        /// configuration applies to the next request.
        /// </summary>
        private bool ValidateServerInformation()
        {
            // The "Bearer " prefix makes tfmToken non-empty even without a logged-in user, so this
            // check only really requires both server addresses, which SetupHttpClients turns into
            // Uris.
            tfmToken = BEARER + (authentication.CurrentLoginUser != null ? authentication.CurrentLoginUser.IAMToken : string.Empty);
            baseAddressMeasurement = configurationService.Current.TMMeasurementServerAddress;
            baseAddressReporting = configurationService.Current.TMReportingServerAddress;
            return (!string.IsNullOrEmpty(tfmToken) && !string.IsNullOrEmpty(baseAddressMeasurement) && !string.IsNullOrEmpty(baseAddressReporting));
        }

        /// <summary>
        /// Both clients get the same accept and authorization headers, and BaseAddress lets later
        /// calls pass relative paths such as URI_POST_MEASUREMENT. new Uri throws
        /// UriFormatException for an address that is not absolute.
        /// </summary>
        private void SetupHttpClients()
        {
            measurementClient = new HttpClient
            {
                BaseAddress = new Uri(baseAddressMeasurement),
                MaxResponseContentBufferSize = MAX_CONTENT_BUFFER,
            };
            measurementClient.DefaultRequestHeaders.Add(ACCEPT, CONTENT_TYPE_JSON);
            measurementClient.DefaultRequestHeaders.Add(AUTHORIZATION, tfmToken);
            reportingClient = new HttpClient
            {
                BaseAddress = new Uri(baseAddressReporting),
                MaxResponseContentBufferSize = MAX_CONTENT_BUFFER
            };
            reportingClient.DefaultRequestHeaders.Add(ACCEPT, CONTENT_TYPE_JSON);
            reportingClient.DefaultRequestHeaders.Add(AUTHORIZATION, tfmToken);
        }

        /// <summary>
        /// Each field is set to null after disposing, so CancelHttpRequest and later calls do not
        /// reach a disposed client.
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
        /// Cancelling a pending request makes its awaited call throw, and the surrounding catch in
        /// GeneratePdfReportViaWeb or GetTemplateList turns that into an empty result.
        /// </summary>
        private void CancelHttpRequest()
        {
            reportingClient?.CancelPendingRequests();
            measurementClient?.CancelPendingRequests();
        }

        /// <summary>
        /// Two paths build the result-id list that PostReport needs. JOB templates post a freshly
        /// built job summary as one measurement. Other templates map the job's tests to result ids
        /// already stored on the measurement server.
        /// </summary>
        private async Task GeneratePdfReportViaWeb(JobViewModel selectedJob, ReportTemplate selectedTemplate, CancellationToken token)
        {
            try
            {
                List<string> resultIds = new List<string>();
                // Set before either path because GetResultsList and FillUpTestDetails read it.
                maxSupportedResults = Convert.ToInt32(selectedTemplate.Metadata.MaximumNumberOfItems);
                // Only the template's first measurement type decides which path is taken.
                if (selectedTemplate.MeasurementType.First() == "JOB")
                {
                    switch (selectedTemplate.Name)
                    {
                        case JOB_SUMMARY_TEMPLATE:
                        case JOB_SUMMARY_WITH_RESULTS_TEMPLATE:
                            string resultId = await PostMeasurement(selectedJob, selectedTemplate, token);
                            if (string.IsNullOrEmpty(resultId))
                            {
                                ErrorDialogMessage = DialogMessage.ReportFailed;
                                return;
                            }
                            resultIds.Add(resultId);
                            break;
                        default:
                            // Any other JOB template name returns with no link and leaves
                            // ErrorDialogMessage unchanged.
                            return;
                    }
                }
                else
                {
                    if (selectedJob.Job.Tests.Any() == false)
                    {
                        ErrorDialogMessage = DialogMessage.NoResultAvailable;
                        return;
                    }
                    // Keeps only the job's categories whose Type equals one of the template's
                    // measurement types, using ordinal, case-sensitive comparison.
                    List<ITestCategory> testCategories = selectedJob.Job.TestCategories.Where(testCategory => selectedTemplate.MeasurementType.Any(measurementTypes => string.Equals(measurementTypes, testCategory.Type))).ToList();
                    if (testCategories.Any() == false)
                    {
                        ErrorDialogMessage = DialogMessage.UnsupportedReportError;
                        return;
                    }
                    List<List<ITest>> listOfSegregatedResults = GetResultsList(selectedJob.Job, testCategories);
                    foreach (List<ITest> testList in listOfSegregatedResults)
                    {
                        // Batches are queried one after another, and the ids keep the order of the
                        // tests within each batch.
                        resultIds.AddRange(await GetSortedResultList(testList, token));
                    }
                }
                if (resultIds.Any())
                {
                    // Example: a template allowing 20 items with 25 collected ids sends only the
                    // first 20.
                    if (resultIds.Count > maxSupportedResults)
                    {
                        resultIds = resultIds.Take(maxSupportedResults).ToList();
                    }
                    string reportId = await PostReport(resultIds.ToArray(), selectedTemplate.TemplateId.ToString(), token);
                    // Only a Completed status leads on to the file lookup; a Failed status, a
                    // timeout or going offline leaves ReportLink empty.
                    if (await GetReportId(reportId, token))
                    {
                        string fileId = await GetFileId(token);
                        string fileLink = await GetFileLink(fileId, selectedJob.JobName, token);
                        ReportLink = fileLink;
                    }
                }
                else
                {
                    // Chooses between an empty result set and the offline error by reading
                    // SynchronizationService's connectivity at this moment.
                    ErrorDialogMessage = SynchronizationService.Instance.Online ? DialogMessage.NoResultAvailable : DialogMessage.OfflineTemplateError;
                }

            }
            catch (Exception)
            {
                // Any exception ends here with no link. That includes a cancelled request, a
                // missing general property, and an ArgumentNullException from a later step given
                // an empty id.
                ReportLink = string.Empty;
            }
        }

        /// <summary>
        /// Gathers tests in category order, and in job order within a category. Tests without
        /// results are skipped because GetSortedResultList reads each test's first result.
        /// </summary>
        private List<List<ITest>> GetResultsList(IJob selectedJob, List<ITestCategory> testCategories)
        {
            List<ITest> generatedTestResults = new List<ITest>();
            foreach (var testCategory in testCategories)
            {
                // List of tests under selected testCategory and which have at least one result
                generatedTestResults.AddRange(selectedJob.Tests.Where(test => test.TestCategory == testCategory.ObjectUniqueIdentifier).Where(test => test.Results != null && test.Results.Any()).ToList());
            }

            List<List<ITest>> listOfSegregatedResults;

            // Get the list of results
            if (generatedTestResults.Count > maxSupportedResults)
            {
                IsLargeReport = true;
                listOfSegregatedResults = generatedTestResults.Take(maxSupportedResults).ToList().DivideIntoSlots(MAX_RESULTS_IN_BATCH_PROCESS);
            }
            else
            {
                IsLargeReport = false;
                listOfSegregatedResults = generatedTestResults.DivideIntoSlots(MAX_RESULTS_IN_BATCH_PROCESS);
            }

            return listOfSegregatedResults;
        }

        /// <summary>
        /// The filter always starts with the JOB clause, so each category is appended after " or ".
        /// Example: categories X and Y give "/reporting/templates?$filter=measurementType eq 'JOB'
        /// or measurementType eq 'X' or measurementType eq 'Y'". An empty list asks for JOB
        /// templates only.
        /// </summary>
        private async Task<List<ReportTemplate>> GetTemplateList(List<string> categories, CancellationToken token)
        {
            List<ReportTemplate> templateList = new List<ReportTemplate>();

            var queryToAppend = TEMPLATE_QUERY_JOB;

            foreach (var category in categories)
            {
                if (queryToAppend != string.Empty)
                {
                    queryToAppend += " or ";
                }

                queryToAppend += string.Format(TEMPLATE_QUERY, category);
            }

            requestUri = $"{GET_TEMPLATE_LIST_URI}{queryToAppend}";

            try
            {
                // No token is passed here; cancellation reaches this request only through
                // CancelHttpRequest.
                HttpResponseMessage response = await reportingClient.GetAsync(requestUri);
                if (response != null && response.IsSuccessStatusCode)
                {
                    TemplateResponseModel responseModel = JsonConvert.DeserializeObject<TemplateResponseModel>(await response.Content.ReadAsStringAsync());
                    // Templates are copied only when the response's Count is positive.
                    if (responseModel != null && responseModel.Count > 0)
                    {
                        foreach (ReportTemplate tmpTemplate in responseModel.Templates)
                        {
                            templateList.Add(tmpTemplate);
                        }
                    }
                }
                else
                {
                    // A non-success status is reported as the offline template error whatever the
                    // current connectivity.
                    ErrorDialogMessage = DialogMessage.OfflineTemplateError;
                    return templateList;
                }
            }
            catch
            {
                // Exceptions, such as hitting the 30-second timeout set by the caller, choose
                // between a general failure and the offline error based on current connectivity.
                ErrorDialogMessage = SynchronizationService.Instance.Online ? DialogMessage.ReportFailed : DialogMessage.OfflineTemplateError;
                return templateList;
            }

            return templateList;
        }
        /// <summary>
        /// Returns null when the status is not successful or the body deserializes to null;
        /// otherwise it returns the server's result list.
        /// </summary>
        private async Task<List<Result>> GetMeasurements(string collectiveResult, CancellationToken token)
        {
            GetResultsModel results = null;
            HttpResponseMessage response = await measurementClient.GetAsync(collectiveResult, token);
            if (response != null && response.IsSuccessStatusCode)
            {
                results = JsonConvert.DeserializeObject<GetResultsModel>(await response.Content.ReadAsStringAsync());
            }

            return results?.Results;
        }

        /// <summary>
        /// Builds one OR query per batch. Example with result ids a and b: after the trailing " or
        /// " is removed, "(metadata/resultid eq 'a') or (metadata/resultid eq 'b')" is appended to
        /// GET_MEASUREMENT_URI.
        /// </summary>
        private async Task<List<string>> GetSortedResultList(List<ITest> testList, CancellationToken token)
        {
            List<string> resultIds = new List<string>();
            StringBuilder requestUri = new StringBuilder(GET_MEASUREMENT_URI);
            requestUri.Append('(');
            foreach (var test in testList)
            {
                // Only each test's first result identifies the test on the server.
                var resultId = test.Results.First().ObjectUniqueIdentifier.ToString();
                requestUri.AppendFormat(FORMAT_RESULT, resultId);
            }
            requestUri.Remove(requestUri.Length - 4, 4);
            requestUri.Append(')');

            // A failed query yields null here; the Any call below then throws, and
            // GeneratePdfReportViaWeb catches it.
            var results = await GetMeasurements(requestUri.ToString(), token);

            // Maps each test's local result identifier, stored as metadata/resultid on the server,
            // to the server's own ResultId. Tests the server did not return are left out, so the
            // list can be shorter than the batch.
            foreach (var test in testList)
            {
                if (results.Any(result => result.Metadata.ResultId == test.Results.First().ObjectUniqueIdentifier.ToString()))
                {
                    resultIds.Add(results
                        .First(result => result.Metadata.ResultId == test.Results.First().ObjectUniqueIdentifier.ToString()).ResultId);
                }
            }

            return resultIds;
        }

        /// <summary>
        /// Sends the job summary as a new measurement and returns the id the server assigns, or an
        /// empty string on any non-success.
        /// </summary>
        private async Task<string> PostMeasurement(JobViewModel job, ReportTemplate selectedTemplate, CancellationToken token)
        {
            string resultId = string.Empty;

            JobSummaryReportModel jobSummaryReportModel = GetJobSummaryReportModel(job, selectedTemplate);

            // GetJobSummaryReportModel must run first, because FillUpTestDetails sets
            // isTestDetailsNull while the model is built.
            if (!isTestDetailsNull)
            {
                StringContent stringContent = new StringContent(JsonConvert.SerializeObject(jobSummaryReportModel), Encoding.UTF8, CONTENT_TYPE_JSON);
                // requestUri is overwritten here and set again by PostReport later on this JOB
                // path.
                requestUri = URI_POST_MEASUREMENT;
                HttpResponseMessage response = await measurementClient.PostAsync(requestUri, stringContent, token);
                if (response != null && response.IsSuccessStatusCode)
                {
                    MeasurementInfoResponse measurementInfoResponse = JsonConvert.DeserializeObject<MeasurementInfoResponse>(await response.Content.ReadAsStringAsync());
                    if (measurementInfoResponse != null)
                    {
                        resultId = measurementInfoResponse.Id;
                    }
                }
            }
            return resultId;
        }

        /// <summary>
        /// Returns the reporting server's report id, or an empty string when the request fails;
        /// GetReportId throws on that empty id.
        /// </summary>
        private async Task<string> PostReport(string[] resultId, string templateId, CancellationToken token)
        {
            if (string.IsNullOrEmpty(templateId))
            {
                throw new ArgumentNullException(string.Format(NULL_ARGUMENT_MESSAGE, nameof(PostReport), nameof(templateId)));
            }
            string reportId = string.Empty;

            StringContent stringContent = PrepareStringContent(resultId, templateId);

            // Starts the request-path chain that GetReportId, GetFileId and GetFileLink extend.
            requestUri = POST_REPORTS;

            HttpResponseMessage response = await reportingClient.PostAsync(requestUri, stringContent, token);
            if (response != null && response.IsSuccessStatusCode)
            {
                ReportResponseModel reportResponseModel = JsonConvert.DeserializeObject<ReportResponseModel>(await response.Content.ReadAsStringAsync());
                if (reportResponseModel != null)
                {
                    reportId = reportResponseModel.ReportId;
                }
            }
            return reportId;
        }
        /// <summary>
        /// Builds the report request body from the fields set in GenerateReportAsync and the user's
        /// locale, distance unit and time-zone settings.
        /// </summary>
        private StringContent PrepareStringContent(string[] resultId, string templateId)
        {
            ReportModel reportModel = new ReportModel(generatedReportFileName, resultId.Length);
            // Array.Copy needs reportModel.Results to hold at least resultId.Length elements.
            Array.Copy(resultId, reportModel.Results, resultId.Length);

            reportModel.Parameters.TemplateId = templateId;
            reportModel.Parameters.TimeZone = GetTimezoneInfo();

            reportModel.Parameters.DistanceUnit = userPreferences.IsMetricSelected() ? UNIT_METER : UNIT_FEET;
            reportModel.Parameters.Locale = localCultureInfoService.GetCultureName();
            reportModel.Metadata.JobId = jobViewModel.JobGuid.ToString();

            // The body is serialized as JSON but labelled with the text/plain media type.
            return new StringContent(JsonConvert.SerializeObject(reportModel), Encoding.UTF8, CONTENT_TYPE_TEXT);
        }
        /// <summary>
        /// Create JobSummanryReportModel
        /// </summary>
        /// <param name="job">job view model</param>
        /// <param name="selectedTemplate">selected report template</param>
        /// <returns>The JobSummaryReport Model.</returns>
        private JobSummaryReportModel GetJobSummaryReportModel(JobViewModel job, ReportTemplate selectedTemplate)
        {
            JobSummaryReportModel reportModel = new JobSummaryReportModel();
            reportModel.Name = job.JobName;
            reportModel.Brief.JsonVersion = JSON_VERSION;
            reportModel.Brief.Measurement.Type = REPORT_TYPE;
            // The timestamp is taken in UTC when the summary is built.
            reportModel.Brief.TestDateTime = DateTime.UtcNow;
            // This part stays empty; the summary content goes into Brief.Measurement.
            reportModel.Measurement = new MeasurementClass();
            reportModel.Metadata = new MetadataClass()
            {
                JobId = job.Job.ObjectUniqueIdentifier.ToString()
            };
            FillUpMeasurementDetails(reportModel.Brief.Measurement, job, selectedTemplate);

            return reportModel;
        }

        /// <summary>
        /// Each First call throws InvalidOperationException if the job lacks the named general
        /// property, and that exception ends report generation in GeneratePdfReportViaWeb.
        /// </summary>
        private void FillUpMeasurementDetails(Measurement measurement, JobViewModel job, ReportTemplate selectedTemplate)
        {
            measurement.Name = job.JobName;
            measurement.Status = job.JobCategory.ToString();
            measurement.Source = job.Job.CreatorApp;
            measurement.Creator = $"{job.Job.Author.FirstName}{" "}{job.Job.Author.LastName}";
            measurement.CreationDate = job.Job.CreationDate.ToUniversalTime();
            measurement.ExpectedEndDate = string.Empty;
            // An empty Due Date leaves ExpectedEndDate empty. Otherwise the value is parsed with
            // the current culture and written in UTC using the round-trip "O" format.
            if (string.IsNullOrEmpty(job.Job.GeneralProperties.First(jobGeneralProperty => jobGeneralProperty.DisplayName == "Due Date").Value) == false)
            {
                measurement.ExpectedEndDate = DateTime.Parse(job.Job.GeneralProperties.First(jobGeneralProperty => jobGeneralProperty.DisplayName == "Due Date").Value).ToUniversalTime()
                    .ToString("O");
            }
            measurement.ConfigFiles = new List<string>();
            foreach (IConfigurationFile configFile in job.Job.ConfigurationFiles)
            {
                measurement.ConfigFiles.Add(configFile.FileName);
            }

            FillUpPropertiesDetails(measurement, job);
            FillUpTestTypesDetails(measurement, job);
            FillUpCommentsDetails(measurement, job);
            FillUpAttachmentDetails(measurement, job);
            // FillUpTestsStatsDetails has to run before FillUpTestDetails, which reads
            // TestsStats.Completed.Count.
            FillUpTestsStatsDetails(measurement, job);
            // Only the WithResults template gets geolocation and per-test details; the plain
            // summary gets empty values.
            switch (selectedTemplate.Name)
            {
                case JOB_SUMMARY_TEMPLATE:
                    measurement.LastGeoLocation = string.Empty;
                    measurement.TestDetails = new List<TestDetails>();
                    break;
                case JOB_SUMMARY_WITH_RESULTS_TEMPLATE:
                    FillUpTestDetails(measurement, job);
                    break;
            }
        }

        /// <summary>
        /// For jobs with executed tests, fills the geolocation and up to maxSupportedResults test
        /// details from tfsApiService.
        /// </summary>
        private void FillUpTestDetails(Measurement measurement, JobViewModel job)
        {
            if (job.IsAnyTestExecuted())
            {
                // The location is looked up for the test with the latest AcquisitionTime.
                Geolocation lastGeoLocation = tfsApiService.RetrieveGeoLocation(job.Job.ObjectUniqueIdentifier.ToString(), job.Job.Tests.OrderBy(a => a.AcquisitionTime).Last().ObjectUniqueIdentifier.ToString());
                if (lastGeoLocation == null || string.IsNullOrEmpty(lastGeoLocation.Lat))
                {
                    measurement.LastGeoLocation = string.Empty;
                }
                else
                {
                    // Formatted as "lat , long" from the strings returned by tfsApiService.
                    measurement.LastGeoLocation = $"{lastGeoLocation.Lat} , {lastGeoLocation.Long}";
                }
                List<TestDetails> testDetails = tfsApiService.RetrieveTestDetails(job.Job.ObjectUniqueIdentifier.ToString(), maxSupportedResults);
                if (testDetails != null)
                {
                    measurement.TestDetails = testDetails;
                    // Completed counts tests with a verdict other than Unknown; more of them than
                    // the template maximum marks the report as large.
                    if (measurement.TestsStats.Completed.Count > maxSupportedResults)
                    {
                        IsLargeReport = true;
                    }
                }
                else
                {
                    // This flag makes PostMeasurement skip the POST, so the report fails with
                    // DialogMessage.ReportFailed.
                    isTestDetailsNull = true;
                }
            }
            else
            {
                measurement.LastGeoLocation = string.Empty;
                measurement.TestDetails = new List<TestDetails>();
            }
        }
        /// <summary>
        /// Total, completed and remaining counts come from the job's tests, while the per-verdict
        /// counts and percentages come from the job status view model.
        /// </summary>
        private void FillUpTestsStatsDetails(Measurement measurement, JobViewModel job)
        {
            JobStatusViewModel jobStatus = job.JobViewModelsContainer.GetJobStatus();
            // When UnkownCount, FailCount and PassCount are all zero, Remaining reports
            // MAX_PERCENTAGE instead of UnDoneVerdictPercentage.
            int countedVerdicts = jobStatus.UnkownCount + jobStatus.FailCount + jobStatus.PassCount;
            measurement.TestsStats = new TestsStats
            {
                Count = job.Job.Tests.Count(),
                Completed = new TestsStatsCompleted()
                {
                    Count = job.Job.Tests.Count(t => t.Verdict != TestVerdict.Unknown),
                    Done = new TestsStatsRemaining()
                    {
                        Count = jobStatus.UnkownCount,
                        Percentage = jobStatus.UnknownVerdictPercentage,
                    },
                    Failed = new TestsStatsRemaining()
                    {
                        Count = jobStatus.FailCount,
                        Percentage = jobStatus.FailVerdictPercentage,
                    },
                    Passed = new TestsStatsRemaining()
                    {
                        Count = jobStatus.PassCount,
                        Percentage = jobStatus.PassVerdictPercentage,
                    },
                    Percentage = jobStatus.UnknownVerdictPercentage + jobStatus.FailVerdictPercentage + jobStatus.PassVerdictPercentage,
                },
                Remaining = new TestsStatsRemaining
                {
                    Count = job.Job.Tests.Count(t => t.Verdict == TestVerdict.Unknown),
                    Percentage = countedVerdicts == 0 ? MAX_PERCENTAGE : jobStatus.UnDoneVerdictPercentage,
                },
            };
        }

        /// <summary>
        /// Lists attachment file names newest first by TimeStamp, or an empty list when there are
        /// none.
        /// </summary>
        private void FillUpAttachmentDetails(Measurement measurement, JobViewModel job)
        {
            measurement.Attachments = new List<string>();
            if (job.Job.Attachments.Any())
            {
                foreach (var attachmentFile in job.Job.Attachments.OrderByDescending(attachment => attachment.TimeStamp))
                {
                    measurement.Attachments.Add(attachmentFile.FileName);
                }
            }
        }

        /// <summary>
        /// Only the first comment is reported. A job with no comments gets an empty Comments
        /// object, and a null first entry leaves Comments unassigned.
        /// </summary>
        private void FillUpCommentsDetails(Measurement measurement, JobViewModel job)
        {
            if (job.Job.Comments.Any())
            {
                var firstComment = job.Job.Comments.FirstOrDefault();
                if (firstComment != null)
                {
                    measurement.Comments = new Reports.Comments()
                    {
                        Commentor = $"{firstComment.AddedBy.FirstName}{" "}{firstComment.AddedBy.LastName}",
                        Date = firstComment.TimeStamp.ToUniversalTime(),
                        PredefinedComment = firstComment.PredefinedComment,
                        UserComment = firstComment.Comment,
                    };
                }
            }
            else
            {
                measurement.Comments = new Reports.Comments();
            }
        }

        /// <summary>
        /// Builds one entry per category from the tests tagged with that category's identifier.
        /// Example: verdicts Passed, Failed and Unknown give Count 3, Completed 2, Passed 1, Failed
        /// 1, Done 0 and Remaining 1, where Done counts ToBeVerified verdicts.
        /// </summary>
        private void FillUpTestTypesDetails(Measurement measurement, JobViewModel job)
        {
            measurement.TestTypes = new List<TestType>();
            foreach (var jobTestCategory in job.Job.TestCategories)
            {
                var listJobTests = job.Job.Tests.Where(t => t.TestCategory == jobTestCategory.ObjectUniqueIdentifier).ToList();
                // Categories that TestCategories.IsGeneric accepts are reported as Generic instead
                // of by their display name.
                measurement.TestTypes.Add(new TestType()
                {
                    SubType = jobTestCategory.SubType,
                    Type = TestCategories.IsGeneric(jobTestCategory) ? GENERIC_TEST_TYPE : jobTestCategory.DisplayName,
                    Stats = new Stats
                    {
                        Count = listJobTests.Count,
                        Completed = new StatsCompleted
                        {
                            Count = listJobTests.Count(t => t.Verdict != TestVerdict.Unknown),
                            Done = new StatsRemaining
                            {
                                Count = listJobTests.Count(t => t.Verdict == TestVerdict.ToBeVerified),
                            },
                            Failed = new StatsRemaining
                            {
                                Count = listJobTests.Count(t => t.Verdict == TestVerdict.Failed),
                            },
                            Passed = new StatsRemaining
                            {
                                Count = listJobTests.Count(t => t.Verdict == TestVerdict.Passed),
                            }
                        },
                        Remaining = new StatsRemaining
                        {
                            Count = listJobTests.Count(t => t.Verdict == TestVerdict.Unknown),
                        }
                    }
                });
            }
        }

        /// <summary>
        /// The six fixed properties must exist by display name or First throws; a null value
        /// becomes an empty string.
        /// </summary>
        private void FillUpPropertiesDetails(Measurement measurement, JobViewModel job)
        {
            var jobGeneralProperties = job.Job.GeneralProperties.ToList();
            measurement.Properties = new Properties()
            {
                Customer = jobGeneralProperties.First(jobGeneralProperty => jobGeneralProperty.DisplayName == "Customer").Value ?? string.Empty,
                Company = jobGeneralProperties.First(jobGeneralProperty => jobGeneralProperty.DisplayName == "Company").Value ?? string.Empty,
                LocationA = jobGeneralProperties.First(jobGeneralProperty => jobGeneralProperty.DisplayName == "Location A").Value ?? string.Empty,
                LocationB = jobGeneralProperties.First(jobGeneralProperty => jobGeneralProperty.DisplayName == "Location B").Value ?? string.Empty,
                OperatorA = jobGeneralProperties.First(jobGeneralProperty => jobGeneralProperty.DisplayName == "Operator A").Value ?? string.Empty,
                OperatorB = jobGeneralProperties.First(jobGeneralProperty => jobGeneralProperty.DisplayName == "Operator B").Value ?? string.Empty,
            };
            measurement.CustomProperties = new Dictionary<string, CustomProperties>();
            // Custom properties are keyed by display name, so two with the same name make
            // Dictionary.Add throw. Each one is marked required and keeps its Order.
            foreach (IGeneralProperty customProperty in job.Job.GeneralProperties.Where(jobGeneralProperty => jobGeneralProperty.Category == GeneralPropertyCategory.Custom))
            {
                measurement.CustomProperties.Add(customProperty.DisplayName, new CustomProperties() { Value = customProperty.Value ?? string.Empty, IsRequired = true, Order = customProperty.Order });
            }
        }

        /// <summary>
        /// Polls the report status every 500 ms for up to two minutes, at most about 240 polls. It
        /// returns true only on Completed. Failed, any status other than Processing, a timeout or
        /// going offline ends the loop with false.
        /// </summary>
        private async Task<bool> GetReportId(string reportId, CancellationToken token)
        {
            if (string.IsNullOrEmpty(reportId))
            {
                throw new ArgumentNullException(string.Format(NULL_ARGUMENT_MESSAGE, nameof(GetReportId), nameof(reportId)));
            }
            bool isReportId = false;
            // Example: "/reporting/reports" becomes "/reporting/reports/r1" for report id r1.
            requestUri += $"/{reportId}";
            Stopwatch watch = new Stopwatch();
            watch.Start();
            string status = STATUS_PROCESSING;
            do
            {
                HttpResponseMessage response = await reportingClient.GetAsync(requestUri, token);
                // A failed request or a null body keeps the status at Processing, so the loop
                // tries again.
                if (response != null && response.IsSuccessStatusCode)
                {
                    ReportResponseModel reportResponse = JsonConvert.DeserializeObject<ReportResponseModel>(await response.Content.ReadAsStringAsync());
                    if (reportResponse != null)
                    {
                        status = reportResponse.Status;
                        if (status == STATUS_COMPLETED)
                        {
                            isReportId = true;
                            break;
                        }
                        if (status == STATUS_FAILED)
                        {
                            break;
                        }
                    }
                }
                // This pause between polls also follows a failed request.
                Thread.Sleep(500);
            }
            while (watch.Elapsed < TimeSpan.FromMinutes(2) && (string.Equals(status, STATUS_PROCESSING) && SynchronizationService.Instance.Online));

            watch.Stop();
            return isReportId;
        }

        /// <summary>
        /// Appends "/files" and returns the id of the first listed file whose extension is .pdf in
        /// any letter case, such as "report.PDF". It returns an empty string if there is none,
        /// which makes GetFileLink throw.
        /// </summary>
        private async Task<string> GetFileId(CancellationToken token)
        {
            string fileId = string.Empty;
            requestUri += $"/{FILES}";

            HttpResponseMessage response = await reportingClient.GetAsync(requestUri, token);
            if (response != null && response.IsSuccessStatusCode)
            {
                List<ReportFileId> reportFileIds = JsonConvert.DeserializeObject<List<ReportFileId>>(await response.Content.ReadAsStringAsync());
                if (reportFileIds != null && reportFileIds.Count > 0)
                {
                    foreach (ReportFileId reportFileId in reportFileIds)
                    {
                        if (string.Equals(Path.GetExtension(reportFileId.Name), FILE_TYPE, StringComparison.OrdinalIgnoreCase))
                        {
                            fileId = reportFileId.FileId;
                            break;
                        }
                    }
                }
            }
            return fileId;
        }

        /// <summary>
        /// Final step. Example: report r1, file id f1 and report file name Job1.pdf give
        /// "/reporting/reports/r1/files/f1/link?name=Job1.pdf"; the name comes from
        /// generatedReportFileName.
        /// </summary>
        private async Task<string> GetFileLink(string fileId, string jobName, CancellationToken token)
        {
            if (string.IsNullOrEmpty(fileId))
            {
                throw new ArgumentNullException(string.Format(NULL_ARGUMENT_MESSAGE, nameof(GetFileLink), nameof(fileId)));
            }
            string fileLink = string.Empty;
            requestUri += $"/{fileId}/{string.Format(LINK, generatedReportFileName)}";
            HttpResponseMessage response = await reportingClient.GetAsync(requestUri, token);
            if (response != null && response.IsSuccessStatusCode)
            {
                ReportFileLink reportFileLink = JsonConvert.DeserializeObject<ReportFileLink>(await response.Content.ReadAsStringAsync());
                if (reportFileLink != null)
                {
                    fileLink = reportFileLink.Link;
                }
            }
            return fileLink;
        }

        /// <summary>
        /// Used as the report's TimeZone parameter and returns the local zone's display name rather
        /// than its Id.
        /// </summary>
        string GetTimezoneInfo()
        {
            return System.TimeZoneInfo.Local.DisplayName;
        }
    }
}
