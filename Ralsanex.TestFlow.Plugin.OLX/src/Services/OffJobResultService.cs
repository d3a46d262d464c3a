/*
 * Keeps the list of off-job test records the connected device reports, downloads their
 * measurements into a cache folder for that device, and exposes the measurement currently shown.
 * GetMeasurementSummaryAsync merges the device's summary into measureList. StartDownloadSequence
 * then fetches each listed record in the background, while DownloadSelectedTestRecordAsync stops
 * that loop, gets the chosen record first and restarts it. A record counts as downloaded when a
 * file named by its ResultId exists under actualDevicePath. Setting CurrentResult carries the
 * selected element over from the last loaded measurement and publishes an update message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.Olm;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.Otdr;
using Microsoft.AppCenter.Crashes;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Model;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public class OffJobResultService : IOffJobResultService
    {
        #region Fields
        /// <summary>
        /// Recomputed on each next/previous request from the current record's position, so its
        /// stored value is not read anywhere else.
        /// </summary>
        private int resultIndex = 0;

        private readonly IOlxSessionManager sessionManager;

        private readonly ApplicationStates applicationStates;

        private MeasureCore currentResult;
        /// <summary>
        /// Last result that had a loaded OlmMeasurement, or null; its selected element position is
        /// reapplied to each newly loaded result.
        /// </summary>
        private MeasureCore previousResult;

        private readonly IMessageHub messageHub;
        /// <summary>
        /// Shared by the background sequence, the selected-record download and the summary request;
        /// StopDownloadSequence cancels whichever source is current.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        private readonly List<Guid> subscriptions = new List<Guid>();
        private readonly IHostEnvironment hostEnvironment;
        private readonly IOlxStorage olxStorage;

        /// <summary>
        /// Empty until a session opens or a record is selected; while empty,
        /// IsMeasurementDownloaded reports false for every record.
        /// </summary>
        private string actualDevicePath;

        private List<TestRecordModel> measureList = new List<TestRecordModel>();
        #endregion

        #region Properties

        public IOlxSession Session => sessionManager.CurrentSession;

        public MeasureCore CurrentResult
        {
            get => currentResult;
            // Order matters: the old value must be stored as previous before it is overwritten,
            // otherwise SelectSpecificElement would read the new result as its own predecessor.
            set
            {
                StorePreviousMeasurement();

                currentResult = value;

                SelectSpecificElement();

                messageHub.Publish(new OnCurrentMeasureUpdated());
            }
        }

        /// <summary>
        /// Returns a new list, so the background loop iterates a snapshot and is unaffected when a
        /// summary merge replaces or changes measureList.
        /// </summary>
        public List<ITestRecord> TestRecordList => measureList.ToList<ITestRecord>();
        #endregion

        #region Constructors
        public OffJobResultService(IOlxSessionManager sessionManager, IMessageHub messageHub, IHostEnvironment hostEnvironment, IOlxStorage olxStorage, ApplicationStates applicationStates)
        {
            this.applicationStates = applicationStates;
            this.sessionManager = sessionManager;
            this.messageHub = messageHub;
            this.olxStorage = olxStorage;
            this.hostEnvironment = hostEnvironment;

            Subscribe<OlxDeviceSessionOpened>(OnDeviceSessionOpened);
            Subscribe<OlxDeviceSessionClosed>(OnDeviceSessionClosed);
            Subscribe<OnSelectNextMeasurement>(SelectNextTestRecord);
            Subscribe<OnSelectPreviousMeasurement>(SelectPreviousTestRecord);

            cancellationTokenSource = new CancellationTokenSource();
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Fire-and-forget: the caller returns at once while a pool task walks a snapshot of the
        /// records. Records already on disk are skipped inside DownloadMeasurement, so a restarted
        /// sequence only fetches the rest. Cancellation ends the loop silently; other errors go to
        /// crash tracking.
        /// </summary>
        public void StartDownloadSequence()
        {
            StopDownloadSequence();

            // A disposed source cannot be reused, so a fresh one is created. When the field is
            // null (after Dispose), no new source is made and using the token below will throw.
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;

                cancellationTokenSource = new CancellationTokenSource();
            }

            var sequenceToken = cancellationTokenSource?.Token;

            Task.Run(async () =>
            {
                try
                {
                    foreach (var testRecord in TestRecordList)
                    {
                        await DownloadMeasurement(testRecord, sequenceToken.Value);
                    }
                }
                catch (OperationCanceledException)
                {

                }
                catch (Exception error)
                {
                    Crashes.TrackError(error);
                }
            });
        }

        public void StopDownloadSequence()
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// A record that is not on disk is fetched from the device ahead of the background loop.
        /// The result is shown if one comes back, and the loop then restarts. A record already on
        /// disk is loaded from its cache file instead.
        /// </summary>
        public async Task DownloadSelectedTestRecordAsync(ITestRecord selectedTestRecord)
        {
            OtdrFormatter.CurrentFormatter.DistanceUnit = Kernos.Unit.Kilometer;
            if (string.IsNullOrEmpty(actualDevicePath))
            {
                // Creates the cache folder lazily when no session-opened message has set the path
                // yet.
                CreateDirectoryForDevice();
            }

            if (!IsMeasurementDownloaded(selectedTestRecord.ResultId))
            {
                StopDownloadSequence();

                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Dispose();
                    cancellationTokenSource = null;

                    cancellationTokenSource = new CancellationTokenSource();
                }

                try
                {
                    // Runs under a fresh token, so the cancel just issued by StopDownloadSequence
                    // does not abort this download.
                    var measureCore = await DownloadMeasurement(selectedTestRecord, cancellationTokenSource.Token);

                    if (measureCore != null)
                    {
                        CurrentResult = measureCore;
                    }

                    StartDownloadSequence();
                }
                catch (OperationCanceledException)
                {

                }
                catch (Exception error)
                {
                    Crashes.TrackError(error);
                }
            }
            else
            {
                try
                {
                    // The source is only replaced in the other branch, so a stop issued after the
                    // last replacement also skips this cache load.
                    if (cancellationTokenSource.IsCancellationRequested)
                    {
                        return;
                    }

                    OlmMeasurement olmMeasurement = null;
                    var testRecordPath = System.IO.Path.Combine(actualDevicePath, selectedTestRecord.ResultId);
                    // File loading runs on the thread pool; the closure's assignment is visible
                    // once the await completes.
                    await Task.Run(() =>
                    {
                        olmMeasurement = olxStorage.LoadOlmMeasurement(testRecordPath);
                    });

                    if (olmMeasurement != null)
                    {
                        CurrentResult = new MeasureCore(olmMeasurement, selectedTestRecord);
                    }
                }
                catch (OperationCanceledException)
                {

                }
                catch (Exception error)
                {
                    Crashes.TrackError(error);
                }
            }
        }

        /// <summary>
        /// Loads from a caller-given path and leaves the download state, the token source and the
        /// record list untouched.
        /// </summary>
        public async Task ReadTestRecordFromFile(ITestRecord selectedTestRecord, string testRecordPath)
        {
            try
            {
                OlmMeasurement olmMeasurement = null;
                await Task.Run(() =>
                {
                    olmMeasurement = olxStorage.LoadOlmMeasurement(testRecordPath);
                });

                if (olmMeasurement != null)
                {
                    CurrentResult = new MeasureCore(olmMeasurement, selectedTestRecord);
                }
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception error)
            {
                Crashes.TrackError(error);
            }
        }

        /// <summary>
        /// Merges by ResultId. Example: list {A,B} and device {B,C} give added [C] and deleted [A].
        /// A is removed and C is appended with its sync flag read from disk. The list is re-sorted
        /// newest first and A's cached file is deleted. If the list is empty, the device list is
        /// sorted and appended. An empty device list clears the list, and a null one leaves it as
        /// is. The current list is returned even after a failure.
        /// </summary>
        public async Task<List<TestRecordModel>> GetMeasurementSummaryAsync()
        {
            try
            {
                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Dispose();
                    cancellationTokenSource = null;

                    cancellationTokenSource = new CancellationTokenSource();
                }

                var testList = await Session.DeviceCommandService.GetOffJobTestRecordsSummaryAsync(cancellationTokenSource.Token);

                if (testList != null)
                {
                    if (measureList.Count > 0 && testList.Count > 0)
                    {
                        var addedTests = testList.Where(a => !measureList.Any(b => b.ResultId == a.ResultId)).ToList();
                        var deletedTests = measureList.Where(y => !testList.Any(x => x.ResultId == y.ResultId)).ToList();

                        // deletedTests holds items taken from measureList itself, so Contains
                        // finds exactly those items.
                        measureList.RemoveAll(a => deletedTests.Contains(a));

                        measureList.AddRange(addedTests.ConvertAll(x => new TestRecordModel(x, IsMeasurementDownloaded(x.ResultId))));

                        // Assigns a new list; snapshots taken earlier through TestRecordList keep
                        // the old contents.
                        measureList = measureList.OrderByDescending(a => a.Timestamp).ToList();

                        if (deletedTests?.Count > 0)
                        {
                            DeleteFiles(deletedTests);
                        }
                    }
                    else if (testList.Count > 0)
                    {
                        testList = testList.OrderByDescending(a => a.Timestamp).ToList();
                        measureList.AddRange(testList.ConvertAll(x => new TestRecordModel(x, IsMeasurementDownloaded(x.ResultId))));
                    }
                    else
                    {
                        measureList.Clear();
                    }
                }

            }
            catch (OperationCanceledException)
            {//Do nothing
            }
            catch (Exception error)
            {
                Crashes.TrackError(error);
            }

            return measureList;
        }

        public string GetActualDevicePath()
        {
            var session = sessionManager.CurrentSession;

            // The folder name is the device name from its fifth character on, so "ABCD1234" gives
            // "1234". A name shorter than four characters makes Substring throw.
            return Path.Combine(hostEnvironment.CacheFilesDirectory,
                session.BleDevice.Name.Substring(4));
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Moves one step forward from the shown record. If that record is no longer listed,
        /// FindIndex gives -1, so the index becomes 0 and the first record is chosen. At the last
        /// record nothing happens.
        /// </summary>
        private async void SelectNextTestRecord(OnSelectNextMeasurement obj)
        {
            var testList = TestRecordList;

            if (testList?.Count > 0)
            {
                resultIndex = testList.FindIndex(a => a.ResultId == CurrentResult.TestRecord.ResultId) + 1;

                if (resultIndex < testList.Count)
                {
                    var selectedItem = testList[resultIndex];

                    // A placeholder with no measurement shows the record at once. Because it has
                    // no measurement, StorePreviousMeasurement keeps the earlier loaded result,
                    // whose element position is then reapplied when the download arrives.
                    CurrentResult = new MeasureCore(null, selectedItem);

                    await DownloadSelectedTestRecordAsync(selectedItem);
                }
            }
        }

        private async void SelectPreviousTestRecord(OnSelectPreviousMeasurement obj)
        {
            var testList = TestRecordList;

            if (testList?.Count > 0)
            {
                // At index 0 or for an unlisted record the index falls below zero and the
                // selection stays put.
                resultIndex = testList.FindIndex(a => a.ResultId == CurrentResult.TestRecord.ResultId) - 1;
                if (resultIndex >= 0)
                {
                    var selectedItem = testList[resultIndex];

                    CurrentResult = new MeasureCore(null, selectedItem);

                    await DownloadSelectedTestRecordAsync(selectedItem);
                }
            }
        }

        /// <summary>
        /// Leaves the field null, so later token use through it fails. The subscriptions are
        /// released so the hub no longer calls into this instance.
        /// </summary>
        public virtual void Dispose()
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;
            }

            ClearSubscriptions();
        }

        private void CreateDirectoryForDevice()
        {
            actualDevicePath = GetActualDevicePath();
            if (!Directory.Exists(actualDevicePath))
            {
                Directory.CreateDirectory(actualDevicePath);
            }
        }

        /// <summary>
        /// Returns null when the record is already cached, when the device returns nothing, or when
        /// saving fails. Because of that last case, callers never show a measurement that has no
        /// cache file. Cancellation is checked before the device request.
        /// </summary>
        private async Task<MeasureCore> DownloadMeasurement(ITestRecord testRecord, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            MeasureCore measureCore = null;
            if (!IsMeasurementDownloaded(testRecord.ResultId))
            {
                cancellationToken.ThrowIfCancellationRequested();
                measureCore = await Session.DeviceCommandService.GetMeasureAsync(testRecord, cancellationToken);

                if (measureCore != null)
                {
                    try
                    {
                        var testRecordPath = Path.Combine(actualDevicePath, testRecord.ResultId);

                        await Task.Run(() =>
                        {
                            olxStorage.SaveOlmMeasurement(measureCore.OlmMeasurement, testRecordPath, true);
                        });

                        // Marks the list entry only after the file is written, so the flag matches
                        // what IsMeasurementDownloaded would report.
                        SetMeasureSync(testRecord.ResultId);
                    }
                    catch (Exception e)
                    {
                        measureCore = null;

                        Crashes.TrackError(e);
                    }
                }
            }

            return measureCore;
        }

        /// <summary>
        /// Matches ResultId ordinally. A record missing from the list, for instance after the list
        /// was cleared, is ignored.
        /// </summary>
        private void SetMeasureSync(string resultId)
        {
            if (measureList == null || measureList.Count == 0)
            {
                return;
            }

            var item = measureList.FirstOrDefault(m => string.CompareOrdinal(resultId, m.ResultId) == 0);

            if (item != null)
            {
                item.IsSynchronized = true;
            }
        }

        private void OnDeviceSessionOpened(OlxDeviceSessionOpened obj)
        {
            CreateDirectoryForDevice();
        }

        /// <summary>
        /// The list is cleared but actualDevicePath and its cached files stay. The shown result is
        /// kept only in on-job mode.
        /// </summary>
        private void OnDeviceSessionClosed(OlxDeviceSessionClosed obj)
        {
            StopDownloadSequence();

            if (applicationStates.AppMode != ApplicationStates.ApplicationMode.Onjob)
            {
                CurrentResult = null;

            }

            measureList.Clear();
        }

        /// <summary>
        /// Lists the folder once, then deletes each file whose name equals a removed ResultId on
        /// its own pool task. These tasks are not awaited, so deletion may finish after the merge
        /// returns.
        /// </summary>
        private void DeleteFiles(List<TestRecordModel> deletedTests)
        {
            DirectoryInfo directory = new DirectoryInfo(actualDevicePath);
            FileInfo[] fileList = directory.GetFiles();

            foreach (var item in deletedTests)
            {

                Task.Run(() =>
                {
                    fileList.Where(x => x.Name == item.ResultId).FirstOrDefault()?.Delete();
                });
            }
        }

        private bool IsMeasurementDownloaded(string resultId)
        {
            if (string.IsNullOrEmpty(resultId) ||
                string.IsNullOrEmpty(actualDevicePath))
            {
                return false;
            }

            return File.Exists(Path.Combine(actualDevicePath, resultId));
        }

        private void StorePreviousMeasurement()
        {
            // Placeholders with no measurement are not stored, so previousResult keeps the last
            // real measurement during next/previous navigation.
            if (currentResult == null || (currentResult != null && currentResult.OlmMeasurement != null))
            {
                previousResult = currentResult;
            }
        }

        private void SelectSpecificElement()
        {
            if (currentResult != null && currentResult.OlmMeasurement != null)
            {
                // NaN is passed when there is no earlier selected element to reapply.
                currentResult.TryToSelectSpecificElement((previousResult?.SelectedLinkElement != null) ? previousResult.SelectedLinkElement.Position : double.NaN, false);
            }
        }

        /// <summary>
        /// Tokens are kept so ClearSubscriptions can unsubscribe every handler registered in the
        /// constructor.
        /// </summary>
        protected void Subscribe<T>(Action<T> action)
        {
            var token = messageHub.Subscribe(action);
            subscriptions.Add(token);
        }

        protected void ClearSubscriptions()
        {
            foreach (var subscription in subscriptions)
            {
                messageHub.Unsubscribe(subscription);
            }

            subscriptions.Clear();
        }
        #endregion
    }
}
