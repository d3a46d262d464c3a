/*
 * Downloads off-job measurement results from the connected device's session, caches each one as a
 * file in a per-device folder, and keeps a sorted list of records marked by whether their file
 * exists. It is driven mostly by message-hub events. A summary request asks the session for result
 * ids, seeds the session's summary from cached files, and then asks for the summaries. A download
 * sequence fetches records one at a time: a TaskCompletionSource gates each fetch until the
 * previous measurement is saved or skipped. Picking an uncached record pauses the sequence,
 * fetches that record first, shows it, and then restarts the full sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.Opm.BleDeviceApi;
using Ralsanex.Opm.Core;
using Ralsanex.Opm.Core.Host;
using Ralsanex.TestFlow.Plugin.Opm.Events;
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Services
{
    internal class OffJobResultService : IOffJobResultService
    {
        /// <summary>
        /// Id of the record the user asked to view before its file existed; the arrival handler
        /// compares against it to decide whether to show the incoming measurement.
        /// </summary>
        private string SelectedResultId { get; set; }
        private int resultIndex;
        private readonly IOpmSessionManager sessionManager;
        private readonly ApplicationStates applicationStates;
        /// <summary>
        /// Previous value of CurrentResult, copied on each assignment by StorePreviousMeasurement.
        /// </summary>
        private MeasureCore currentResult;
        private MeasureCore previousResult;
        public IOpmSession Session => sessionManager.CurrentSession;
        private readonly IMessageHub messageHub;
        /// <summary>
        /// Ids returned by the message hub for each handler registered in the constructor, kept so
        /// ClearSubscriptions can remove them.
        /// </summary>
        private readonly List<Guid> subscriptions = new List<Guid>();
        /// <summary>
        /// Records shown to the user, sorted newest first; UpdateResultSummaryList and
        /// OnDeviceSessionClosed rebuild or clear it.
        /// </summary>
        private List<TestRecordModel> measureList = new List<TestRecordModel>();
        /// <summary>
        /// Cancels the current download loop; StartDownloadSequence disposes it and replaces it
        /// with a fresh source.
        /// </summary>
        private CancellationTokenSource cancellationTokenSourceForDownloadSequence;
        private readonly IHostEnvironment hostEnvironment;
        private readonly IOpmStorage opmStorage;
        /// <summary>
        /// Folder for the connected device's cached results; empty until CreateDirectoryForDevice
        /// runs, and IsMeasurementDownloaded reports false while it is empty.
        /// </summary>
        private string actualDevicePath;

        /// <summary>
        /// Gate between record downloads: created before each fetch and completed when that
        /// measurement is handled, when its file already exists, or when a sequence is stopped or
        /// fails.
        /// </summary>
        private TaskCompletionSource<bool> tcs;
        public MeasureCore CurrentResult
        {
            get => currentResult;
            // Every assignment, including null or the same value, saves the old value first and
            // then publishes OnCurrentMeasureUpdated.
            set
            {
                StorePreviousMeasurement();
                currentResult = value;
                messageHub.Publish(new OnCurrentMeasureUpdated());
            }
        }
        /// <summary>
        /// Builds a new list on each read, so callers may remove items without changing
        /// measureList.
        /// </summary>
        public List<ITestRecord> TestRecordList => measureList.ToList<ITestRecord>();

        public OffJobResultService(IOpmSessionManager sessionManager, IMessageHub messageHub, IHostEnvironment hostEnvironment,
            ApplicationStates applicationStates, IOpmStorage opmStorage)

        {
            this.applicationStates = applicationStates;
            this.sessionManager = sessionManager;
            this.messageHub = messageHub;
            this.opmStorage = opmStorage;
            this.hostEnvironment = hostEnvironment;

            // Each registration goes through Subscribe so its id is recorded for later removal.
            Subscribe<OpmDeviceSessionOpened>(OnDeviceSessionOpened);
            Subscribe<OpmDeviceSessionClosed>(OnDeviceSessionClosed);
            Subscribe<MeasureCoreAvailable>(OnMeasureCoreAvailable);
            Subscribe<OnSelectNextMeasurement>(SelectNextTestRecord);
            Subscribe<OnSelectPreviousMeasurement>(SelectPreviousTestRecord);
            Subscribe<ResultIdsAvailable>(OnResultIdsAvailable);
            Subscribe<StartResultDownload>(OnStartResultDownload);
            Subscribe<StartSummaryDownload>(OnStartSummaryDownload);
            cancellationTokenSourceForDownloadSequence = new CancellationTokenSource();
        }

        private void OnStartSummaryDownload(StartSummaryDownload obj)
        {
            GetMeasurementSummary();
        }

        /// <summary>
        /// Cancels the running loop and completes the gate so a pending wait does not block before
        /// a full sequence restarts.
        /// </summary>
        private void OnStartResultDownload(StartResultDownload obj)
        {
            StopDownloadSequence();
            tcs?.TrySetResult(true);
            StartDownloadSequence();

        }

        /// <summary>
        /// Runs on the UI thread. Records already cached are put into the session summary before
        /// the device is asked for summaries. Any exception is swallowed.
        /// </summary>
        private void OnResultIdsAvailable(ResultIdsAvailable obj)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {

                    if (obj.ResultIds != null)
                    {
                        await LoadSummaryOfSyncedTestsFromFile(obj.ResultIds);
                    }

                    if (Session != null)
                    {
                        await Session.MeasurementService.RequestOffJobResultSummaryByIdListAsync();
                    }

                }
                catch (Exception) { }

            });
        }

        /// <summary>
        /// Runs only when a session exists and its ResultSummary is still null. It creates an empty
        /// list and fills it on a background thread with one TestRecord for each id whose cached
        /// file loads. Ids without a file are skipped.
        /// </summary>
        private async Task LoadSummaryOfSyncedTestsFromFile(List<string> resultIds)
        {
            try
            {
                if (Session != null)
                {
                    if (Session.MeasurementService.ResultSummary == null)
                    {
                        Session.MeasurementService.ResultSummary = new List<ITestRecord>();
                        await Task.Run(async () =>
                        {
                            foreach (string id in resultIds)
                            {
                                if (IsMeasurementDownloaded(id))
                                {
                                    IOpmMeasurement opmMeasurement = null;
                                    string testRecordPath = Path.Combine(actualDevicePath, id);

                                    await Task.Run(() => { opmMeasurement = opmStorage.LoadOpmMeasurement(testRecordPath); });
                                    if (opmMeasurement != null)
                                        Session.MeasurementService.ResultSummary.Add(new TestRecord()
                                        {
                                            Id = id,
                                            DateTime = opmMeasurement.DateTime,
                                            Name = opmMeasurement.TestMetadata.Name,
                                            Status = opmMeasurement.Status.ToString()
                                        });
                                }
                            }
                        });
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// With no list, it downloads every record in TestRecordList except the ids the session
        /// reports as failed, and announces completion at the end. With a list, it downloads only
        /// those records and announces nothing.
        /// </summary>
        public void StartDownloadSequence(List<ITestRecord> testList = null)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                bool isSelectedDownload = true;
                StopDownloadSequence();
                if (testList == null)
                {
                    isSelectedDownload = false;
                    testList = TestRecordList;
                    // Removes failed ids from the copy only; measureList keeps them.
                    testList.RemoveAll(x => Session != null && Session.MeasurementService.FailedResultIdList.Contains(x.Id));
                }

                // StopDownloadSequence above has already cancelled the old source, so the loop
                // that follows gets an uncancelled token.
                if (cancellationTokenSourceForDownloadSequence != null)
                {
                    cancellationTokenSourceForDownloadSequence.Dispose();
                    cancellationTokenSourceForDownloadSequence = null;
                    cancellationTokenSourceForDownloadSequence = new CancellationTokenSource();
                }

                try
                {
                    int downloadedRecordCount = 0;
                    await Session.MeasurementService.RegisterNotifyCallbackAsync();

                    foreach (ITestRecord testRecord in testList)
                    {
                        // In a full sequence the first record starts at once. Later records, and
                        // every record of a selected download, first wait until the previous gate
                        // completes. For example, with records A, B and C, B waits until A's
                        // measurement is saved or A is found already cached.
                        if ((downloadedRecordCount > 0 || isSelectedDownload) && tcs != null)
                        {
                            await tcs.Task;
                        }
                        // A new gate is created before each fetch; the arrival handler or
                        // DownloadMeasurement completes it.
                        tcs = new TaskCompletionSource<bool>();

                        if (cancellationTokenSourceForDownloadSequence != null)
                        {
                            cancellationTokenSourceForDownloadSequence.Token.ThrowIfCancellationRequested();
                            await DownloadMeasurement(testRecord, cancellationTokenSourceForDownloadSequence.Token);
                        }
                        downloadedRecordCount++;
                    }

                    // Only a full pass over the list publishes MeasurementSynchronizationComplete;
                    // a cancelled or failed loop leaves through a catch and publishes nothing.
                    if (!isSelectedDownload)
                    {
                        messageHub.Publish(new MeasurementSynchronizationComplete());
                    }

                }
                catch (OperationCanceledException)
                {
                    // On cancellation or any other error, the gate is completed so a later
                    // sequence or selection is not left waiting.
                    tcs?.TrySetResult(true);
                }
                catch (Exception)
                {
                    tcs?.TrySetResult(true);
                }
            });
        }

        /// <summary>
        /// Only signals cancellation. The loop notices it at its next token check or inside
        /// GetResultById.
        /// </summary>
        public void StopDownloadSequence()
        {
            cancellationTokenSourceForDownloadSequence?.Cancel();
        }
        /// <summary>
        /// If the record's file exists, it is loaded and shown directly. Otherwise the running
        /// sequence is paused, the id is remembered, and a one-record sequence starts after the
        /// current gate completes. The arrival handler then shows the record and restarts the full
        /// sequence.
        /// </summary>
        public void DownloadSelectedTestRecordAsync(ITestRecord selectedTestRecord)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Sets up the device folder on first use, so the cache check below looks in the
                // right place.
                if (string.IsNullOrEmpty(actualDevicePath))
                {
                    CreateDirectoryForDevice();
                }
                if (!IsMeasurementDownloaded(selectedTestRecord.Id))
                {
                    StopDownloadSequence();
                    List<ITestRecord> testList = new List<ITestRecord>();
                    testList.Add(selectedTestRecord);
                    SelectedResultId = selectedTestRecord.Id;
                    if (tcs != null)
                        await tcs.Task;
                    StartDownloadSequence(testList);
                }
                else
                {
                    try
                    {
                        // Once the sequence has been stopped and not restarted, the cached record
                        // is not loaded.
                        if (cancellationTokenSourceForDownloadSequence.IsCancellationRequested)
                        {
                            return;
                        }

                        IOpmMeasurement opmMeasurement = null;
                        string testRecordPath = Path.Combine(actualDevicePath, selectedTestRecord.Id);

                        await Task.Run(() =>
                        {
                            opmMeasurement = opmStorage.LoadOpmMeasurement(testRecordPath);
                        });
                        if (opmMeasurement != null)
                            CurrentResult = new MeasureCore(opmMeasurement, selectedTestRecord);
                    }
                    catch (OperationCanceledException) { }
                    catch (Exception)
                    {

                    }
                }
            });
        }


        /// <summary>
        /// Merges the session's ResultSummary into measureList by id and returns the sorted list.
        /// Example: if measureList holds A and B and the summary holds B and C, then A is removed
        /// and its cached file deleted, and C is added with its cache flag. The list then holds B
        /// and C, newest first.
        /// </summary>
        public List<TestRecordModel> UpdateResultSummaryList()
        {
            try
            {
                if (Session != null)
                {
                    var testList = Session.MeasurementService.ResultSummary;
                    if (testList != null)
                    {
                        // The diff is used only when both lists already have entries. An empty
                        // measureList takes the whole summary. An empty summary clears measureList
                        // without deleting any files.
                        if (measureList.Count > 0 && testList.Count > 0)
                        {
                            var addedTests = testList.Where(a => measureList.All(b => b.Id != a.Id)).ToList();
                            var deletedTests = measureList.Where(y => testList.All(x => x.Id != y.Id)).ToList();
                            // deletedTests holds the same objects as measureList, so Contains
                            // matches them by reference.
                            measureList.RemoveAll(a => deletedTests.Contains(a));

                            measureList.AddRange(addedTests.ConvertAll(x => new TestRecordModel(x, IsMeasurementDownloaded(x.Id))));
                            // Sorting creates a new list, so earlier callers keep the old,
                            // unsorted instance.
                            measureList = measureList.OrderByDescending(a => a.DateTime).ToList();

                            if (deletedTests.Count > 0)
                            {
                                DeleteFiles(deletedTests);
                            }
                        }
                        else if (testList.Count > 0)
                        {
                            measureList.AddRange(testList.ConvertAll(x => new TestRecordModel(x, IsMeasurementDownloaded(x.Id))));
                            measureList = measureList.OrderByDescending(a => a.DateTime).ToList();
                        }
                        else
                        {
                            measureList.Clear();
                        }
                    }
                }
            }
            catch (OperationCanceledException) { }

            catch (Exception)
            {

            }
            // Returns measureList unchanged when there is no session or summary, or when an
            // exception occurred partway through the merge.
            return measureList;
        }
        /// <summary>
        /// Starts a summary refresh on the UI thread. It drops any pending selection, stops
        /// downloads and releases the gate before asking the session for result ids. The answer
        /// comes back as ResultIdsAvailable.
        /// </summary>
        public void GetMeasurementSummary()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    SelectedResultId = null;
                    StopDownloadSequence();
                    tcs?.TrySetResult(true);
                    if (Session != null)
                        await Session.MeasurementService.RequestOffJobResultIdList();

                }
                catch (Exception) { }
            });
        }
        /// <summary>
        /// Returns the cache subfolder named by the device name minus its first four characters. As
        /// a side effect, it deletes every other "PX1"-prefixed folder in the cache directory. With
        /// no session it returns an empty string, which makes IsMeasurementDownloaded report false.
        /// </summary>
        public string GetActualDevicePath()
        {
            var session = sessionManager.CurrentSession;
            if (session == null)
            {
                return string.Empty;
            }

            // Substring(4) throws for names shorter than four characters; CreateDirectoryForDevice
            // catches that and leaves the path unchanged.
            var newPath = Path.Combine(hostEnvironment.CacheFilesDirectory, session.BleDevice.Name.Substring(4));
            var dirs = new DirectoryInfo(hostEnvironment.CacheFilesDirectory);

            var subdirs = dirs
                .EnumerateDirectories()
                .Where(dir =>
                    dir.Name.StartsWith("PX1", StringComparison.Ordinal) &&
                    dir.Name != session.BleDevice.Name.Substring(4))
                .ToArray();

            // Delete other devices' results
            foreach (var directory in subdirs)
            {
                Directory.Delete(directory.FullName, true);
            }

            return newPath;
        }
        /// <summary>
        /// Each TestRecordList read is a fresh copy; the index found in one copy is used against
        /// another copy built from the same measureList.
        /// </summary>
        private void SelectNextTestRecord(OnSelectNextMeasurement obj)
        {
            if (TestRecordList != null && TestRecordList.Count > 0)
            {
                // If the current record is not in the list, FindIndex gives -1, so the next index
                // is 0 and the first record is chosen. At the last of 3 records, index 3 is not
                // below 3, so nothing happens.
                resultIndex = TestRecordList.FindIndex(a => a.Id == CurrentResult.TestRecord.Id) + 1;
                if (resultIndex < TestRecordList.Count)
                {
                    var testRecord = TestRecordList[resultIndex];
                    // Shows the record at once with no measurement yet;
                    // DownloadSelectedTestRecordAsync then loads it or fetches it.
                    CurrentResult = new MeasureCore(null, testRecord);
                    DownloadSelectedTestRecordAsync(testRecord);
                }
            }
        }
        private void SelectPreviousTestRecord(OnSelectPreviousMeasurement obj)
        {
            if (TestRecordList != null && TestRecordList.Count > 0)
            {
                // Reading CurrentResult.TestRecord requires a current result. An unknown current
                // id gives -2 and an index of 0 gives -1, and both leave the selection unchanged.
                resultIndex = TestRecordList.FindIndex(a => a.Id == CurrentResult.TestRecord.Id) - 1;
                if (resultIndex >= 0)
                {
                    var testRecord = TestRecordList[resultIndex];
                    CurrentResult = new MeasureCore(null, testRecord);
                    DownloadSelectedTestRecordAsync(testRecord);
                }
            }
        }
        /// <summary>
        /// Handles each measurement the session delivers. The gate is completed in finally whatever
        /// happens, so the download loop moves on even after a failure.
        /// </summary>
        private void OnMeasureCoreAvailable(MeasureCoreAvailable obj)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // With no measurement data, nothing is saved. A matching selection is still
                    // shown, and the full sequence restarts.
                    if (obj.MeasurementCore.OpmMeasurement == null)
                    {
                        await Session.MeasurementService.RegisterNotifyCallbackAsync();
                        if (SelectedResultId != null && SelectedResultId == obj.MeasurementCore.TestRecord.Id)
                        {
                            CurrentResult = obj.MeasurementCore;
                            SelectedResultId = null;
                            StartDownloadSequence();
                        }
                        return;
                    }
                    // Marks the dates as local time without shifting their clock value, before the
                    // measurement is written to disk.
                    obj.MeasurementCore.OpmMeasurement.DateTime = DateTime.SpecifyKind(Convert.ToDateTime(obj.MeasurementCore.TestRecord.DateTime), DateTimeKind.Local);
                    obj.MeasurementCore.OpmMeasurement.Unit.LastCalibrationDate = DateTime.SpecifyKind(Convert.ToDateTime(obj.MeasurementCore.OpmMeasurement.Unit.LastCalibrationDate), DateTimeKind.Local);
                    // Only the first measurement's readings get this treatment, so the payload
                    // must contain at least one measurement.
                    AddTimeZoneToMinMaxReading(obj.MeasurementCore.OpmMeasurement.Measurements[0].Readings);
                    string testRecordPath = Path.Combine(actualDevicePath, obj.MeasurementCore.TestRecord.Id);
                    // The file is written before the record is shown or marked synced, so a later
                    // IsMeasurementDownloaded check finds it.
                    await Task.Run(() => { opmStorage.SaveOpmMeasurement(obj.MeasurementCore.OpmMeasurement, testRecordPath); });
                    // A record the user picked is shown once it arrives. The selection is cleared
                    // and the full sequence resumes; already-cached records are skipped quickly
                    // there.
                    if (SelectedResultId != null && SelectedResultId == obj.MeasurementCore.TestRecord.Id)
                    {
                        CurrentResult = obj.MeasurementCore;
                        SelectedResultId = null;
                        StartDownloadSequence();
                    }
                    // First throws if the id is not in measureList; that exception is swallowed by
                    // the catch above.
                    SetMeasureSync(obj.MeasurementCore.TestRecord.Id);
                }
                catch (Exception)
                {
                }
                finally
                {
                    tcs?.TrySetResult(true);
                }
            });
        }
        /// <summary>
        /// Readings other than the first Min and first Max are left as they are.
        /// </summary>
        private void AddTimeZoneToMinMaxReading(List<Reading> readings)
        {
            var minReading = readings.FirstOrDefault(x => x.Kind == ReadingKind.Min);
            var maxReading = readings.FirstOrDefault(x => x.Kind == ReadingKind.Max);

            if (minReading != null)
            { minReading.Timestamp = DateTime.SpecifyKind(Convert.ToDateTime(minReading.Timestamp), DateTimeKind.Local); }
            if (maxReading != null)
            { maxReading.Timestamp = DateTime.SpecifyKind(Convert.ToDateTime(maxReading.Timestamp), DateTimeKind.Local); }
        }
        /// <summary>
        /// Failures from path lookup or folder creation are swallowed, leaving actualDevicePath at
        /// its last value.
        /// </summary>
        private void CreateDirectoryForDevice()
        {
            try
            {
                actualDevicePath = GetActualDevicePath();
                if (!Directory.Exists(actualDevicePath))
                {
                    Directory.CreateDirectory(actualDevicePath);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
        /// <summary>
        /// The token is checked before the cache lookup and again before the device request, so a
        /// stop between the two still prevents the fetch.
        /// </summary>
        private async Task DownloadMeasurement(ITestRecord testRecord, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!IsMeasurementDownloaded(testRecord.Id))
            {
                cancellationToken.ThrowIfCancellationRequested();
                await Session.MeasurementService.GetResultById(testRecord.Id, cancellationToken);
            }
            else
            {
                // No download is needed, so the gate is completed here; otherwise the loop would
                // wait for an arrival that never comes.
                tcs?.TrySetResult(true);
            }
        }
        private void SetMeasureSync(string id)
        {
            if (measureList == null || measureList.Count == 0)
            {
                return;
            }
            // The guard above only covers an empty list; an unknown id still reaches First.
            var deviceRecord = measureList.First(m => id == m.Id);
            if (deviceRecord != null)
            {
                deviceRecord.IsSynchronized = true;
            }
        }
        private void OnDeviceSessionOpened(OpmDeviceSessionOpened obj)
        {
            CreateDirectoryForDevice();
        }
        /// <summary>
        /// Closes the local report and stops downloads. The shown result is kept in on-job mode and
        /// cleared otherwise, and the record list is emptied.
        /// </summary>
        private void OnDeviceSessionClosed(OpmDeviceSessionClosed obj)
        {
            IFileService fileService = Factory.IocInstance.Get<IFileService>();
            fileService.CloseLocalReport();
            StopDownloadSequence();
            if (applicationStates.AppMode != ApplicationStates.ApplicationMode.Onjob)
            {
                CurrentResult = null;
            }
            measureList.Clear();
        }
        /// <summary>
        /// Takes one snapshot of the folder's files and deletes each file whose name equals a
        /// removed record's id. The deletes run on background tasks that are not awaited.
        /// </summary>
        private void DeleteFiles(List<TestRecordModel> deletedTests)
        {
            var directoryInfo = new DirectoryInfo(actualDevicePath);
            FileInfo[] fileList = directoryInfo.GetFiles();
            foreach (TestRecordModel item in deletedTests)
            {
                Task.Run(() =>
                {
                    FileInfo fileToDelete = fileList.FirstOrDefault(x => x.Name == item.Id);
                    fileToDelete?.Delete();
                });
            }
        }
        private void StorePreviousMeasurement()
        {
            previousResult = currentResult;
        }
        /// <summary>
        /// A record counts as downloaded when a file named by its id exists in the device folder.
        /// An empty id or an unset folder gives false.
        /// </summary>
        private bool IsMeasurementDownloaded(string resultId)
        {
            if (string.IsNullOrEmpty(resultId) || string.IsNullOrEmpty(actualDevicePath))
            {
                return false;
            }
            return File.Exists(Path.Combine(actualDevicePath, resultId));
        }
        /// <summary>
        /// Registers the handler with the hub and keeps the returned id for ClearSubscriptions.
        /// </summary>
        private void Subscribe<T>(Action<T> action)
        {
            Guid subscription = messageHub.Subscribe(action);
            subscriptions.Add(subscription);
        }
        /// <summary>
        /// Unsubscribes every recorded handler and empties the list, so calling it again does
        /// nothing.
        /// </summary>
        private void ClearSubscriptions()
        {
            foreach (Guid item in subscriptions)
            {
                messageHub.Unsubscribe(item);
            }
            subscriptions.Clear();
        }
    }
}
