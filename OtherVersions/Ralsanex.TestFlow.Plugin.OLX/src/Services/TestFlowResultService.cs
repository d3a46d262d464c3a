/*
 * Synchronises unsynced device measurements into the host's test flow and then sends the job back
 * to the device. StartSyncAsync runs SyncJob on a worker task, which asks the device for records
 * after the last stored result id and downloads each measurement. It saves those that match a test
 * of the current handle, flags every record on the device, then rebuilds and sends the job with
 * this class as the progress sink. Progress, completion and errors are published on the message
 * hub, and SetCurrentTest must be called first because the sync reads CurrentTest throughout.
 */
using Easy.MessageHub;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Device;
using Ralsanex.Olx.Core.Models.TestFlow;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.TestFlow.Plugin.OLX.TestFlow;
using Ralsanex.TestFlowMobile.SDK;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public class TestFlowResultService : ITestFlowResultService, IDisposable, IProgress<DeviceCommandProgress>
    {
        /// <summary>
        /// Replaced for each sync and disposed and set to null when the sync ends, so a later Stop
        /// has nothing to cancel.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Result id of the last measurement saved by the latest download, persisted per job when a
        /// sync ends; SyncJob's local of the same name holds the stored starting id instead.
        /// </summary>
        string lastKnownResultId;
        /// <summary>
        /// Unique id of the test given to SetCurrentTest, searched for by ReturnToCurrentTest after
        /// a sync.
        /// </summary>
        Guid currentTestUniqueId = new Guid();

        readonly IOlxSessionManager sessionManager;
        readonly IHostEnvironment hostEnvironment;
        readonly OlxJobCreator olxJobCreator;
        readonly IMessageHub messageHub;
        readonly ResultsStorage resultsStorage;
        /// <summary>
        /// Kept between syncs; rebuilt when it is missing, when the job id changes, and before
        /// every send.
        /// </summary>
        Job _job;

        public TestFlowResultService(
            IOlxSessionManager sessionManager,
            IHostEnvironment hostEnvironment,
            OlxJobCreator olxJobCreator,
            IMessageHub messageHub,
            ResultsStorage resultsStorage)
        {
            this.sessionManager = sessionManager;
            this.hostEnvironment = hostEnvironment;
            this.olxJobCreator = olxJobCreator;
            this.messageHub = messageHub;
            this.resultsStorage = resultsStorage;

            _cancellationTokenSource = new CancellationTokenSource();
            CurrentTest = new CurrentTest(this.messageHub);
        }

        public CurrentTest CurrentTest { get; private set; }

        /// <summary>
        /// Records the test's unique id for ReturnToCurrentTest, then lets CurrentTest decide which
        /// selection events to publish.
        /// </summary>
        public void SetCurrentTest(ITestFlowTestHandle testFlowTestHandle, ITestInfo testInfo)
        {
            currentTestUniqueId = testInfo.TestProperties.UniqueId;
            CurrentTest.SetNewTest(testFlowTestHandle, testInfo);
        }

        /// <summary>
        /// Before the first sync this cancels the constructor's source, which StartSyncAsync
        /// replaces, so that cancel does not carry over.
        /// </summary>
        public void Stop()
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }
        }
        public bool SyncInProgress { get; private set; }

        #region Synchronisation

        public async Task StartSyncAsync()
        {
            SyncInProgress = true;
            // Last-known ids are kept in the cache directory under the BLE device name with its
            // first four characters dropped.
            LastKnownResultStorage _lastKnownResultStorage = new LastKnownResultStorage(hostEnvironment.CacheFilesDirectory, sessionManager.CurrentSession.BleDevice.Name.Substring(4));
            CreateNewCancellationTokenSource();
            // SyncJob blocks on device calls with Result and Wait, so their failures reach the
            // await wrapped in AggregateException.
            var syncAllTests = Task.Run(() => SyncJob(_lastKnownResultStorage, _cancellationTokenSource.Token));

            try
            {
                await syncAllTests;
            }
            catch (AggregateException ex)
            {
                // Wrapped cancellations are skipped; every other inner exception publishes its own
                // SyncErrorOccured, so one sync can report several errors.
                foreach (var es in ex.InnerExceptions)
                {
                    if (es is OperationCanceledException)
                    {
                        continue;
                    }
                    else
                    {
                        SyncErrorOccured();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // A cancellation thrown directly, such as the per-record token check after Stop,
                // is reported as an error here.
                SyncErrorOccured();
            }
            catch (Exception)
            {
                SyncErrorOccured();
            }
            finally
            {
                // Runs on every outcome: the source is dropped first so a late Stop does nothing,
                // then the test handle is walked back to the current test.
                DisposeCancellationTokenSource();
                ReturnToCurrentTest(CurrentTest.TestFlowTestHandle.GetTestsEnumerator());
                // If no record was saved this run, the value reset at the start of the download is
                // stored; if the sync failed earlier, the previous run's value (or null) is
                // stored.
                _lastKnownResultStorage.SaveLastKnownResultId(lastKnownResultId, CurrentTest.TestInfo.JobProperties.JobId);
                // Published after any SyncErrorOccured, including after failure or cancellation.
                messageHub.Publish(new SyncCompleted());
                SyncInProgress = false;
            }
        }

        void SyncJob(
            LastKnownResultStorage lastKnownResultStorage,
            CancellationToken token)
        {
            var deviceCommandService = sessionManager.CurrentSession.DeviceCommandService;
            // The id stored by an earlier sync is passed with the job id to the device's summary
            // query.
            var lastKnownResultId = lastKnownResultStorage.GetLastKnowResultId(CurrentTest.TestInfo);
            var unsyncedTests = deviceCommandService
                .GetJobUnsyncTestRecordsSummaryAsync(CurrentTest.TestInfo.JobProperties.JobId, lastKnownResultId, token).Result;

            // _job must exist before the download because ModityTestInJob edits its tests.
            if (_job == null || CurrentTest.TestInfo.JobProperties.JobId != _job.JobId)
            {
                _job = olxJobCreator.CreateJob(CurrentTest.TestFlowTestHandle.GetTestsEnumerator());
            }

            DownloadUnsyncedResults(unsyncedTests, token);
            SendJob(deviceCommandService, token);
        }
        
        /// <summary>
        /// Walks a fresh enumerator from Reset until Current has the stored unique id or MoveNext
        /// returns false. The do-while reads Current before any MoveNext, so it relies on the
        /// enumerator exposing the first test right after Reset.
        /// </summary>
        void ReturnToCurrentTest(IEnumerator<ITestInfo> enumeratorTestInfo)
        {
            enumeratorTestInfo.Reset();
            do
            {
                Guid _currentTestUniqueId = enumeratorTestInfo.Current.TestProperties.UniqueId;
                if (_currentTestUniqueId.CompareTo(currentTestUniqueId) == 0)
                {
                    break;
                }
            } while (enumeratorTestInfo.MoveNext());
            enumeratorTestInfo.Dispose();
        }

        void DownloadUnsyncedResults(IList<Olx.Core.Models.ITestRecord> unsyncedTests, CancellationToken token)
        {
            var deviceCommandService = sessionManager.CurrentSession.DeviceCommandService;
            // Only a saved record replaces this, so it ends as the ResultId of the last record
            // saved.
            lastKnownResultId = string.Empty;

            int syncedResultCount = 1;
            // Progress is per test id, not per record: records under three test ids publish 1/3,
            // 2/3 and 3/3, each before that group is fetched.
            var unsyncedTestsGroupedByTestId = unsyncedTests.GroupBy(u => u.TestId);
            // Unique ids of all tests in the handle as Guid strings, used to match record TestIds
            // below.
            var searchForTestInfoResult = SearchForTestInfo(CurrentTest.TestFlowTestHandle.GetTestsEnumerator());
            foreach (var unsyncedTestsPerTestId in unsyncedTestsGroupedByTestId)
            {
                messageHub.Publish(new SyncUpdated()
                {
                    TestSyncedCount = syncedResultCount++,
                    TotalUnsyncedTestsCount = unsyncedTestsGroupedByTestId.Count()
                });

                foreach (var unsyncedTestRecord in unsyncedTestsPerTestId)
                {
                    // Checked once per record, so Stop takes effect between records.
                    token.ThrowIfCancellationRequested();
                    var measurementCore = deviceCommandService.GetUnsyncMeasureAsync(unsyncedTestRecord, null, token).Result;

                    // A null measurement fails the error-code check through the null-conditional
                    // and is not saved.
                    if (measurementCore?.ErrorCode == DataErrorCode.NoError && IsUnsyncTestRecordExistsInTestInfoList(unsyncedTestRecord, searchForTestInfoResult))
                    {
                        ModityTestInJob(unsyncedTestRecord);
                        var testInfoToSave = GetTestInfoToSave(CurrentTest.TestFlowTestHandle, unsyncedTestRecord);
                        resultsStorage
                            .SaveResults(unsyncedTestRecord, CurrentTest.TestFlowTestHandle, testInfoToSave, measurementCore,
                            sessionManager.CurrentSession.OlxDevice.Name, sessionManager.CurrentSession.DeviceCommandService.DeviceConnectInfo.UniqueId);
                        lastKnownResultId = measurementCore.TestRecord.ResultId;
                    }
                    // Every fetched record is flagged, including ones with no matching test; the
                    // flag tells whether the fetch succeeded, not whether the result was saved.
                    deviceCommandService.SetUnsyncMeasureSyncedFlagAsync(unsyncedTestRecord, measurementCore?.ErrorCode == DataErrorCode.NoError, token).Wait();
                }
            }
        }

        /// <summary>
        /// Announces the send, then blocks until the device call completes, with progress coming
        /// back through Report.
        /// </summary>
        void SendJob(IOlxDeviceCommandService deviceCommandService, CancellationToken token)
        {
            _job = olxJobCreator.CreateJob(CurrentTest.TestFlowTestHandle.GetTestsEnumerator());
            messageHub.Publish(new SyncJobBeginning());
            deviceCommandService.SendJobAsync(_job, this, token).Wait();
        }

        /// <summary>
        /// Copies result id, verdict, timestamp and, only when advisor use is set, the advisor
        /// rating onto the job test with the same Guid; with no match the job is unchanged. A
        /// ResultId that is not a Guid makes Guid.Parse throw FormatException, which ends the sync
        /// through the general handler.
        /// </summary>
        void ModityTestInJob(Olx.Core.Models.ITestRecord unsyncedTest)
        {
            Guid.TryParse(unsyncedTest.TestId, out Guid testId);
            if (_job.Tests.Any(test => test.TestId == testId))
            {
                var testToChange = _job.Tests.FirstOrDefault(test => test.TestId == testId);
                testToChange.ResultId = Guid.Parse(unsyncedTest.ResultId);
                testToChange.AdvisorRating = unsyncedTest.UseAdvisor ? unsyncedTest.AdvisorRating : default(int?);
                testToChange.Verdict = unsyncedTest.Verdict;
                // The timestamp is read from the record viewed as IShareable.
                testToChange.ResultDateTime = ((Olx.Core.Models.IShareable)unsyncedTest).Timestamp;
            }
        }
        
        void SyncErrorOccured()
        {
            messageHub.Publish(new SyncErrorOccured());
        }

        #endregion


        #region Dispose pattern
        /// <summary>
        /// Disposing the source does not cancel its token, so a running sync is not stopped by
        /// this.
        /// </summary>
        public virtual void Dispose()
        {
            DisposeCancellationTokenSource();
        }

        void CreateNewCancellationTokenSource()
        {
            DisposeCancellationTokenSource();
            _cancellationTokenSource = new CancellationTokenSource();
        }

        void DisposeCancellationTokenSource()
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }
        }
        #endregion

        /// <summary>
        /// Progress sink for SendJobAsync; each percentage is republished as SyncJobProgression.
        /// </summary>
        public void Report(DeviceCommandProgress value)
        {
            messageHub.Publish(new SyncJobProgression(value.Percentage));
        }

        #region Testflow Test Info Helpers

        /// <summary>
        /// Reads Current before MoveNext, as ReturnToCurrentTest does, and formats each id with
        /// Guid.ToString's lowercase hyphenated form.
        /// </summary>
        static List<string> SearchForTestInfo(IEnumerator<ITestInfo> testsEnumerator)
        {
            var testInfoResult = new List<string>();
            testsEnumerator.Reset();
            do
            {
                testInfoResult.Add(testsEnumerator.Current.TestProperties.UniqueId.ToString());
            } while (testsEnumerator.MoveNext());
            testsEnumerator.Dispose();
            return testInfoResult;
        }

        static bool IsUnsyncTestRecordExistsInTestInfoList(Olx.Core.Models.ITestRecord unsyncedTestRecord, List<string> testflowTestInfoList)
        {
            foreach (var testflowTestInfo in testflowTestInfoList)
            {
                if (IsTestRecordAndTestInfoHasSameId(testflowTestInfo, unsyncedTestRecord.TestId))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Ordinal and case-sensitive: a TestId in upper case or without hyphens does not match a
        /// Guid.ToString value.
        /// </summary>
        static bool IsTestRecordAndTestInfoHasSameId(string testPropertiesUniqueId, string testRecordTestId) =>
            string.CompareOrdinal(testPropertiesUniqueId, testRecordTestId) == 0;

        /// <summary>
        /// Falls back to the first test, read right after Reset, when nothing matches; the caller
        /// reaches this only after a match was confirmed.
        /// </summary>
        ITestInfo GetTestInfoToSave(ITestFlowTestHandle testHandle, Olx.Core.Models.ITestRecord unsyncedTestRecord)
        {
            var testsEnumerator = testHandle.GetTestsEnumerator();
            testsEnumerator.Reset();
            var testInfo = testsEnumerator.Current;
            do
            {
                if (IsTestRecordAndTestInfoHasSameId(testsEnumerator.Current.TestProperties.UniqueId.ToString(), unsyncedTestRecord.TestId))
                {
                    testInfo = testsEnumerator.Current;
                    break;
                }
            } while (testsEnumerator.MoveNext());

            return testInfo;
        }
        #endregion
    }
}
