/*
 * Looks up the latest firmware for the connected device on an update server chosen from the
 * TestFlow environment name, then downloads that file into the device folder and checks it against
 * the server's hash. GetLatestFirmwareVersion picks the server, starts the query without awaiting
 * it, and a continuation publishes success or failure on the message hub, depending on whether
 * ProductInformation ended up set. DownloadFirmwareFile reads ProductInformation and the folder
 * captured when a device session opens, so it only succeeds after both are in place. errorCode and
 * progressPercentage are shared across the asynchronous steps. They are read when a result is
 * published and reset afterwards, and alreadyPublished limits each download to one result event.
 */
using Easy.MessageHub;
using Ralsanex.Opm.BleDeviceApi;
using Ralsanex.Opm.Core.Model;
using Ralsanex.TestFlow.Plugin.Opm.Events;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.Resources;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlowMobile.SDK;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.TestFlow.Plugin.Opm.Services
{
    internal class FirmwareDownloadService : IFirmwareDownloadService
    {
        private const string KEY_PROD = "PROD";
        private const string KEY_QA = "QA";
        private const string KEY_DEV = "DEV";

        private const string FANTASIO_SERVER_DEV_PREFIX = "dev3a";
        private const string FANTASIO_SERVER_PROD = "https://productservice-softwareupdate.vendorcloud.example";
        private const string FANTASIO_SERVER_INTERNAL = "https://productservice-softwareupdate-internal.vendorcloud.example";
        private const string FANTASIO_SERVER_DEV = "https://productservice-softwareupdate-dev.vendorcloud.example";

        /// <summary>
        /// Placeholders are the dev prefix, the serial number and the tags, inserted as given; e.g.
        /// in DEV with serial "123" and tags "x" this becomes
        /// "/dev3aupdateApi/v1/configurations/latest?device=123&amp;tags=x".
        /// </summary>
        private const string URI_GET_FIRMWARE_INFORMATION = "/{0}updateApi/v1/configurations/latest?device={1}&tags={2}";

        /// <summary>
        /// Appended to the exception message so ErrorMessage names the step that was cancelled.
        /// </summary>
        private const string TASK_CANCELLED_MESSAGE = " Task Cancelled:{0} ";

        private readonly IMessageHub messageHub;
        private readonly ApplicationStates appStates;
        private readonly IOffJobResultService offJobResultService;
        private readonly IOpmSessionManager opmSessionManager;
        /// <summary>
        /// Set only by OnDeviceSessionOpened; until a session opens it is null, and
        /// DownloadFirmwareFile then publishes a failure.
        /// </summary>
        private string actualDevicePath;
        private string baseAddressFirmwareServer;
        private string tfmEnvironmentName;
        private HttpClient firmwareVersionClient;
        private WebClient firmwareWebClient;
        /// <summary>
        /// A value of 100 is what PublishFileDownloadStatus treats as success; it is set to 0 again
        /// after every publish.
        /// </summary>
        private int progressPercentage;
        /// <summary>
        /// The completion handler and the finally block of DownloadFileViaWebAsync both publish;
        /// this flag lets only the first of them send an event for a download.
        /// </summary>
        private bool alreadyPublished;
        /// <summary>
        /// Holds a FileDownloadErrorCode cast to byte; it is copied into the failure event and then
        /// reset to NoError.
        /// </summary>
        private byte errorCode;

        public ProductsInformationModel ProductInformation { get; set; }
        public bool IsFirmwareUpdateCancelled { get; set; }
        public string ErrorMessage { get; set; }
        public string FileNameWithPath { get; set; }

        public FirmwareDownloadService(ApplicationStates appStates, IMessageHub messageHub, IOpmSessionManager opmSessionManager, IOffJobResultService offJobResultService)
        {
            this.messageHub = messageHub;
            this.appStates = appStates;
            this.opmSessionManager = opmSessionManager;
            this.offJobResultService = offJobResultService;
            // Subscribing here refreshes the download folder on every session opened for the
            // lifetime of the service.
            this.messageHub.Subscribe<OpmDeviceSessionOpened>(OnDeviceSessionOpened);
        }

        private void OnDeviceSessionOpened(OpmDeviceSessionOpened obj)
        {
            actualDevicePath = offJobResultService.GetActualDevicePath();
        }

        public void GetLatestFirmwareVersion(FirmwareInformationModel firmwareInformation)
        {
            // Clears the outcome of any earlier query before a new one starts.
            IsFirmwareUpdateCancelled = false;
            ErrorMessage = string.Empty;
            errorCode = (byte)FileDownloadErrorCode.NoError;
            if (ValidateServerInformation())
            {
                // A fresh client per query; PostGetVersionAction disposes it once the query task
                // ends.
                firmwareVersionClient = new HttpClient
                {
                    BaseAddress = new Uri(baseAddressFirmwareServer)
                };
                // Not awaited, so this returns at once; GetFirmwareVersionViaWebAsync catches its
                // own exceptions, and the continuation runs once it finishes.
                GetFirmwareVersionViaWebAsync(firmwareInformation.SerialNumber, firmwareInformation.Tags)
                    .ContinueWith(PostGetVersionAction);
            }
            else
            {
                // With no usable server the result rests on ProductInformation as an earlier query
                // left it; when null, the failure carries the NoError code set above.
                PublishGetVersionInfoStatus();
            }
        }

        public void DownloadFirmwareFile(CancellationToken token)
        {
            FileNameWithPath = string.Empty;
            if (ProductInformation == null || string.IsNullOrEmpty(ProductInformation.FileName)
                || string.IsNullOrEmpty(ProductInformation.Location) || string.IsNullOrEmpty(actualDevicePath))
            {
                // Cleared so the failure below is actually published.
                alreadyPublished = false;
                PublishFileDownloadStatus();
            }
            else
            {
                progressPercentage = 0;
                alreadyPublished = false;
                // Path.Combine returns the second part alone when it is rooted, and keeps ".."
                // segments, hence the containment check next.
                FileNameWithPath = Path.Combine(actualDevicePath, ProductInformation.FileName);
                // A file name that resolves outside the device folder is rejected; progress is 0
                // here, so a failure is published.
                if (!IsPathInsideFolder(actualDevicePath, FileNameWithPath))
                {
                    FileNameWithPath = string.Empty;
                    PublishFileDownloadStatus();
                }
                else if (File.Exists(FileNameWithPath))
                {
                    // A file already present counts as downloaded and is not hashed again.
                    progressPercentage = 100;
                    PublishFileDownloadStatus();
                }
                else
                {
                    firmwareWebClient = new WebClient();
                    // Handlers are removed again in DisposeWebClients, which both completion paths
                    // call.
                    firmwareWebClient.DownloadFileCompleted += FirmwareWebClient_DownloadFileCompleted;
                    firmwareWebClient.DownloadProgressChanged += FirmwareWebClient_DownloadProgressChanged;
                    DownloadFileViaWebAsync(FileNameWithPath, token);
                }
            }
        }

        private static bool IsPathInsideFolder(string folder, string path)
        {
            // The trailing separator stops a sibling such as "/data/device" from matching folder
            // "/data/dev"; e.g. "/data/dev/../other/f.bin" resolves to "/data/other/f.bin" and
            // fails the ordinal, case-sensitive prefix test.
            var fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullFolder, StringComparison.Ordinal);
        }

        private void PostGetVersionAction(Task obj)
        {
            DisposeHttpClients();
            PublishGetVersionInfoStatus();
        }

        private void PublishGetVersionInfoStatus()
        {
            // A null ProductInformation is the only failure signal for the query; errorCode just
            // says why.
            if (ProductInformation == null)
            {
                messageHub.Publish(new OnGetVersionInfoFailure { FileDownloadErrorCode = errorCode });
                errorCode = (byte)FileDownloadErrorCode.NoError;
            }
            else
            {
                messageHub.Publish(new OnGetVersionInfoSuccess());
            }
        }

        private void DisposeHttpClients()
        {
            // Null check and reset keep a second call harmless.
            if (firmwareVersionClient != null)
            {
                firmwareVersionClient.Dispose();
                firmwareVersionClient = null;
            }
        }

        private void DisposeWebClients()
        {
            if (firmwareWebClient != null)
            {
                // Unsubscribing before disposal keeps this client's later events from reaching the
                // handlers.
                firmwareWebClient.DownloadFileCompleted -= FirmwareWebClient_DownloadFileCompleted;
                firmwareWebClient.DownloadProgressChanged -= FirmwareWebClient_DownloadProgressChanged;
                firmwareWebClient.Dispose();
                firmwareWebClient = null;
            }
        }

        private async Task GetFirmwareVersionViaWebAsync(string serialNumber, string tags)
        {
            try
            {
                var uri = string.Format(URI_GET_FIRMWARE_INFORMATION, IsDevEnvironmentPrefix(), serialNumber, tags);
                var httpResponseMessage = await firmwareVersionClient.GetAsync(uri);
                // A non-success status leaves ProductInformation as it was and only records the
                // error code.
                if (httpResponseMessage == null || !httpResponseMessage.IsSuccessStatusCode)
                {
                    errorCode = (byte)FileDownloadErrorCode.VersionRequestError;
                    return;
                }

                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    var versionResponseData = JsonConvert.DeserializeObject<FirmwareVersionResponseModel>(await httpResponseMessage.Content.ReadAsStringAsync());
                    if (versionResponseData != null && versionResponseData.ProductsInformation != null
                        && versionResponseData.ProductsInformation.Count > 0)
                    {
                        // There is no break, so when several products match, the last one in the
                        // response is kept.
                        foreach (var productInfo in versionResponseData.ProductsInformation)
                        {
                            // Contains is ordinal and case-sensitive.
                            if (productInfo.Name.Contains(Resources.Resources.OpticalPowerExpert))
                            {
                                ProductInformation = productInfo;
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                ProductInformation = null;
                ErrorMessage = ex.Message + string.Format(TASK_CANCELLED_MESSAGE, "GetFirmwareVersionViaWebAsync");
                IsFirmwareUpdateCancelled = true;
            }
            catch (HttpRequestException hreex)
            {
                ProductInformation = null;
                ErrorMessage = hreex.Message;
                errorCode = (byte)FileDownloadErrorCode.VersionRequestError;
            }
            catch (Exception ex)
            {
                ProductInformation = null;
                ErrorMessage = ex.Message;
                errorCode = (byte)FileDownloadErrorCode.VersionRequestError;
            }
        }

        private void GetTfmEnvironmentName()
        {
            // Without a TestFlow handle the name is empty, which later makes the server invalid.
            tfmEnvironmentName = appStates.TestFlowHandle != null ? appStates.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.EnvironmentName) : string.Empty;
        }

        private void GetFirmwareServerUrl()
        {
            var baseAddress = string.Empty;
            if (string.IsNullOrEmpty(tfmEnvironmentName))
            {
                baseAddress = string.Empty;
            }
            else if (string.Compare(tfmEnvironmentName, KEY_PROD, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                baseAddress = FANTASIO_SERVER_PROD;
            }
            else if (string.Compare(tfmEnvironmentName, KEY_QA, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                baseAddress = FANTASIO_SERVER_INTERNAL;
            }
            else if (string.Compare(tfmEnvironmentName, KEY_DEV, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                baseAddress = FANTASIO_SERVER_DEV;
            }

            // The setting OPM_SOFTWARE_UPDATE_URL points the query at another server; by default it
            // goes to the address of the environment above.
            baseAddressFirmwareServer = string.IsNullOrEmpty(baseAddress) ? baseAddress : Environment.GetEnvironmentVariable("OPM_SOFTWARE_UPDATE_URL") ?? baseAddress;
        }

        private bool IsValidFirmwareServer()
        {
            return !string.IsNullOrEmpty(tfmEnvironmentName) && !string.IsNullOrEmpty(baseAddressFirmwareServer);
        }

        /// <summary>
        /// Returned as object because it only feeds string.Format; it yields "dev3a" for DEV and
        /// empty otherwise.
        /// </summary>
        private object IsDevEnvironmentPrefix()
        {
            var devEnvironmentPrefix = string.Empty;
            if (!string.IsNullOrEmpty(tfmEnvironmentName) && string.Compare(tfmEnvironmentName, KEY_DEV, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                devEnvironmentPrefix = FANTASIO_SERVER_DEV_PREFIX;
            }

            return devEnvironmentPrefix;
        }

        private bool ValidateServerInformation()
        {
            // Order matters: the URL is derived from the name, and validity reads both fields.
            GetTfmEnvironmentName();
            GetFirmwareServerUrl();
            return IsValidFirmwareServer();
        }

        private void CancelFirmwareUpdateRequest()
        {
            if (firmwareVersionClient != null)
            {
                // Pending requests of the current query fail with an OperationCanceledException
                // inside GetFirmwareVersionViaWebAsync.
                firmwareVersionClient.CancelPendingRequests();
            }
        }

        private void FirmwareWebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Only stored here; the completion handler and PublishFileDownloadStatus read it.
            progressPercentage = e.ProgressPercentage;
        }

        private void FirmwareWebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // The last progress report is posted apart from this event and can come after it:
                // a download that ended without error or cancellation holds the whole file.
                if (e.Error == null && !e.Cancelled)
                {
                    progressPercentage = 100;
                }

                if (progressPercentage == 100)
                {
                    // Preset so an empty file reports UnknownError; IsFileCorrupt overrides it
                    // with FileSystemError on a hash mismatch.
                    errorCode = (byte)FileDownloadErrorCode.UnknownError;
                    // An empty file skips the hash check; if the file is missing, the else branch
                    // runs and success is reported.
                    if (File.Exists(FileNameWithPath) && (IsFileEmpty() || IsFileCorrupt()))
                    {
                        File.Delete(FileNameWithPath);
                        progressPercentage = 0;
                    }
                    else
                    {
                        errorCode = (byte)FileDownloadErrorCode.NoError;
                        // After a good download, every other file in the device folder whose name
                        // contains the product string is deleted, so only the new file remains.
                        foreach (var filePathEntry in Directory.GetFiles(actualDevicePath)
                            .Where(fileEntry => Path.GetFileName(fileEntry).Contains(Resources.Resources.OpticalPowerExpert) 
                            && string.CompareOrdinal(fileEntry, FileNameWithPath) != 0))
                        {
                            File.Delete(filePathEntry);
                        }
                    }
                }
                else
                {
                    // An incomplete download is removed; a hash mismatch marks it as
                    // FileSystemError, anything else as UnknownError.
                    errorCode = (byte)FileDownloadErrorCode.UnknownError;
                    if (File.Exists(FileNameWithPath))
                    {
                        if (IsFileCorrupt())
                        {
                            errorCode = (byte)FileDownloadErrorCode.FileSystemError;
                        }
                        File.Delete(FileNameWithPath);
                    }
                }
            }
            catch(Exception)
            {
                // Any exception, such as an IO error while deleting, turns the outcome into a
                // failure.
                progressPercentage = 0;
                errorCode = (byte)FileDownloadErrorCode.UnknownError;
            }
            finally
            {
                // Runs even after an exception, so the client is always released and a result is
                // always attempted.
                DisposeWebClients();
                PublishFileDownloadStatus();
            }
        }

        private bool IsFileEmpty()
        {
            // Also sets errorCode as a side effect, which the caller relies on.
            if (new FileInfo(FileNameWithPath).Length == 0)
            {
                errorCode = (byte)FileDownloadErrorCode.UnknownError;
                return true;
            }
            return false;
        }

        private bool IsFileCorrupt()
        {
            // Reads the response headers of firmwareWebClient, so this must run before
            // DisposeWebClients; with no client or no ETag the web value is empty and any existing
            // file counts as corrupt.
            var md5FromWeb = GetMd5FromWeb();
            var md5FromLocalFile = ComputeLocalFileMd5(FileNameWithPath);
            var stringComparisonResult = string.CompareOrdinal(md5FromWeb, md5FromLocalFile);
            if (stringComparisonResult != 0)
            {
                errorCode = (byte)FileDownloadErrorCode.FileSystemError;
                return true;
            }
            return false;
        }

        private string CleanMd5Value(string md5)
        {
            // Brings both forms to one shape: BitConverter gives "AB-12" and an ETag arrives as
            // "\"AB12\""; both become "ab12".
            return md5.Replace("-", "").Replace("\"", "").ToLowerInvariant();
        }

        private string ComputeLocalFileMd5(string fileName)
        {
            // Stays empty when the file is missing, which never matches a non-empty ETag.
            var md5ReturnValue = string.Empty;

            if (File.Exists(fileName))
            {
                using (var md5AlgorithmProvider = MD5.Create())
                using (var stream = File.OpenRead(fileName))
                {
                    var md5ByteArray = md5AlgorithmProvider.ComputeHash(stream);
                    md5ReturnValue = CleanMd5Value(BitConverter.ToString(md5ByteArray));
                }
            }

            return md5ReturnValue;
        }

        private string GetMd5FromWeb()
        {
            var md5 = string.Empty;

            if (firmwareWebClient != null && firmwareWebClient.ResponseHeaders != null && firmwareWebClient.ResponseHeaders.Count > 0)
            {
                var headerValues = firmwareWebClient.ResponseHeaders.GetValues("ETag");
                if (headerValues != null && headerValues.Length > 0)
                {
                    // Takes the first non-empty ETag value and ignores the rest.
                    var md5Values = headerValues.Where(md5Value => !string.IsNullOrEmpty(md5Value));
                    foreach (var md5Value in md5Values)
                    {
                        md5 = CleanMd5Value(md5Value);
                        break;
                    }
                }
            }

            return md5;
        }

        private async Task DownloadFileViaWebAsync(string path, CancellationToken token)
        {
            try
            {
                // A token cancelled before the start throws at once, so the catch marks the
                // download as cancelled and a failure is published.
                token.ThrowIfCancellationRequested();
                // While the download runs, cancelling the token calls CancelAsync; the
                // registration ends with the await, so later cancellation does not reach the
                // client.
                using (token.Register(firmwareWebClient.CancelAsync))
                {
                    // Location must be an absolute URI; otherwise the Uri constructor throws and
                    // the general catch handles it.
                    await firmwareWebClient.DownloadFileTaskAsync(new Uri(ProductInformation.Location), path);
                }
            }
            catch (OperationCanceledException ex)
            {
                ErrorMessage = ex.Message + string.Format(TASK_CANCELLED_MESSAGE, "DownloadFileViaWebAsync");
                IsFirmwareUpdateCancelled = true;
                errorCode = (byte)FileDownloadErrorCode.UnknownError;
            }
            catch (WebException webException)
            {
                ErrorMessage = webException.Message;
                // Every failure path sets this flag, not only cancellation.
                IsFirmwareUpdateCancelled = true;
                errorCode = SetErrorCode(webException);
            }
            catch(Exception ex)
            {
                ErrorMessage = ex.Message;
                IsFirmwareUpdateCancelled = true;
                errorCode = (byte)FileDownloadErrorCode.UnknownError;
            }
            finally
            {
                DisposeWebClients();
                PublishFileDownloadStatus();
            }
        }

        private static byte SetErrorCode(WebException ex)
        {
            // Connection-level failures map to VersionRequestError, e.g. Timeout; others such as
            // ProtocolError for an HTTP error status map to UnknownError.
            switch (ex.Status)
            {
                case WebExceptionStatus.NameResolutionFailure:
                case WebExceptionStatus.ConnectFailure:
                case WebExceptionStatus.Timeout:
                case WebExceptionStatus.ProxyNameResolutionFailure:
                case WebExceptionStatus.RequestProhibitedByProxy:
                    return (byte)FileDownloadErrorCode.VersionRequestError;
                default:
                    return (byte)FileDownloadErrorCode.UnknownError;
            }
        }

        private void PublishFileDownloadStatus()
        {
            if (!alreadyPublished)
            {
                // Success depends only on progress reaching 100; the error code is sent only with
                // a failure.
                if (progressPercentage == 100)
                {
                    messageHub.Publish(new OnFileDownloadSuccess());
                }
                else
                {
                    messageHub.Publish(new OnFileDownloadFailure { FileDownloadErrorCode = errorCode });
                    errorCode = (byte)FileDownloadErrorCode.NoError;
                }
                progressPercentage = 0;
                alreadyPublished = true;
            }
        }
    }
}
