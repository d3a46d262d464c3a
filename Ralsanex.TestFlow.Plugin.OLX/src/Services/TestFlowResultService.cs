/*
 * Pulls unsynced test records from the device of the current OLX session into TestFlow, then sends
 * a freshly built job back to the device. StartSyncAsync runs SyncJob on a pool thread. SyncJob
 * looks up the last known result ID for the current test and fetches the unsynced record summary.
 * It then saves each matching measurement through ResultsStorage, sets each record's synced flag
 * on the device, and sends the job. Progress, completion and errors are published on the message
 * hub, and job-send progress arrives through Report. SetCurrentTest must run before a sync,
 * because every step reads CurrentTest's handle and test info.
 */
using Easy.MessageHub;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Device;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.Core.Models.TestFlow;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.TestFlow.Plugin.OLX.TestFlow;
using Ralsanex.TestFlowMobile.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
	public class TestFlowResultService : ITestFlowResultService, IDisposable, IProgress<DeviceCommandProgress>
	{
		/// <summary>
		/// Replaced at the start of each sync and disposed and nulled when it ends, so Stop has
		/// nothing to cancel between syncs.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;
		/// <summary>
		/// ResultId of the last record saved by the latest download, or empty when none was saved;
		/// it is stored per job when each sync ends.
		/// </summary>
		private string lastKnownResultId;
		private readonly IOlxSessionManager sessionManager;
		private readonly IHostEnvironment hostEnvironment;
		private readonly OlxJobCreator olxJobCreator;
		private readonly IMessageHub messageHub;
		private readonly ResultsStorage resultsStorage;
		/// <summary>
		/// SyncJob creates this when it is absent or the job ID has changed, ModityTestInJob
		/// updates its tests, and SendJob rebuilds it.
		/// </summary>
		private Job job;
		/// <summary>
		/// Recorded even when CurrentTest keeps its old test; ReturnToCurrentTest searches for this
		/// ID.
		/// </summary>
		private Guid currentTestUniqueId;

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
			cancellationTokenSource = new CancellationTokenSource();
			CurrentTest = new CurrentTest(messageHub);
		}

		public CurrentTest CurrentTest { get; private set; }

		public void SetCurrentTest(ITestFlowTestHandle testFlowTestHandle, ITestInfo testInfo)
		{
			currentTestUniqueId = testInfo.TestProperties.UniqueId;
			CurrentTest.SetNewTest(testFlowTestHandle, testInfo);
		}

		public void Stop()
		{
			if (cancellationTokenSource != null)
			{
				cancellationTokenSource.Cancel();
			}
		}

		public bool SyncInProgress { get; private set; }

		public async Task StartSyncAsync()
		{
			SyncInProgress = true;
			// The device name must have at least four characters, because the first four are
			// dropped to key the storage; a shorter name throws before the try block.
			var lastKnownResultStorage = new LastKnownResultStorage(hostEnvironment.CacheFilesDirectory, sessionManager.CurrentSession.BleDevice.Name.Substring(4));
			CreateNewCancellationTokenSource();

			Task task = Task.Run(() => SyncJob(lastKnownResultStorage, cancellationTokenSource.Token));
			try
			{
				await task;
			}
			catch (AggregateException aex)
			{
				// SyncJob's blocking .Result and .Wait calls wrap failures in AggregateException.
				// A cancellation wrapped this way publishes no error, and each other inner
				// exception publishes one.
				foreach (var ex in aex.InnerExceptions)
				{
					if (!(ex is OperationCanceledException))
					{
						SyncErrorOccured();
					}
				}
			}
			catch (OperationCanceledException)
			{
				// A direct OperationCanceledException, such as from ThrowIfCancellationRequested
				// during download, still publishes an error.
				SyncErrorOccured();
			}
			catch (Exception)
			{
				SyncErrorOccured();
			}
			finally
			{
				// Runs on success and failure alike. If SyncJob failed before downloading, the
				// lastKnownResultId left by the previous sync is saved again.
				DisposeCancellationTokenSource();
				ReturnToCurrentTest(CurrentTest.TestFlowTestHandle.GetTestsEnumerator());
				lastKnownResultStorage.SaveLastKnownResultId(lastKnownResultId, CurrentTest.TestInfo.JobProperties.JobId);
				messageHub.Publish(new SyncCompleted());
				SyncInProgress = false;
			}
		}

		private void SyncJob(LastKnownResultStorage lastKnownResultStorage, CancellationToken token)
		{
			var olxDevice = sessionManager.CurrentSession.DeviceCommandService;
			var currentTestLastKnownResultId = lastKnownResultStorage.GetLastKnowResultId(CurrentTest.TestInfo);
			var unsyncedTestRecords = olxDevice.GetJobUnsyncTestRecordsSummaryAsync(CurrentTest.TestInfo.JobProperties.JobId, currentTestLastKnownResultId, token).Result;
			if (job == null || CurrentTest.TestInfo.JobProperties.JobId != job.JobId)
			{
				job = olxJobCreator.CreateJob(CurrentTest.TestFlowTestHandle.GetTestsEnumerator());
			}
			// SendJob replaces job with a fresh CreateJob result before sending, so the sent job
			// is built after every download has been saved.
			DownloadUnsyncedResults(unsyncedTestRecords, token);
			SendJob(olxDevice, token);
		}

		/// <summary>
		/// Resets the enumerator and advances until a test's UniqueId equals currentTestUniqueId or
		/// the tests run out, then disposes it. Current is read before any MoveNext, so this relies
		/// on the enumerator exposing the first test right after Reset.
		/// </summary>
		private void ReturnToCurrentTest(IEnumerator<ITestInfo> enumeratorTestInfo)
		{
			enumeratorTestInfo.Reset();
			Guid testUniqueId;
			do
			{
				testUniqueId = enumeratorTestInfo.Current.TestProperties.UniqueId;
			} while (testUniqueId.CompareTo(currentTestUniqueId) != 0 && enumeratorTestInfo.MoveNext());
			enumeratorTestInfo.Dispose();
		}

		private void DownloadUnsyncedResults(IList<ITestRecord> unsyncedTests, CancellationToken token)
		{
			var olxDevice = sessionManager.CurrentSession.DeviceCommandService;
			// Cleared first so that a run that saves nothing leaves it empty; otherwise it ends as
			// the ResultId of the last saved record.
			lastKnownResultId = string.Empty;
			int i = 1;

			// GroupBy is deferred, so the Count below regroups on each publish. For example, test
			// IDs A, A, B give two groups and report progress 1 of 2, then 2 of 2.
			var testsGroupedByTestId = unsyncedTests.GroupBy(u => u.TestId);
			var testflowTestInfoList = SearchForTestInfo(CurrentTest.TestFlowTestHandle.GetTestsEnumerator());
			foreach (var recordsForTestId in testsGroupedByTestId)
			{
				messageHub.Publish(new SyncUpdated()
				{
					TestSyncedCount = i++,
					TotalUnsyncedTestsCount = testsGroupedByTestId.Count()
				});
				foreach (var unsyncedTest in recordsForTestId)
				{
					token.ThrowIfCancellationRequested();
					var measureCore = olxDevice.GetUnsyncMeasureAsync(unsyncedTest, null, token).Result;
					// A record is saved only when the fetch succeeded and its TestId matches a
					// TestFlow test; records for other tests are skipped.
					if (measureCore.ErrorCode == DataErrorCode.Success && IsUnsyncTestRecordExistsInTestInfoList(unsyncedTest, testflowTestInfoList))
					{
						ModityTestInJob(unsyncedTest);
						var currentTestInfoToSave = GetTestInfoToSave(CurrentTest.TestFlowTestHandle, unsyncedTest);
						resultsStorage.SaveResults(unsyncedTest, CurrentTest.TestFlowTestHandle, currentTestInfoToSave, measureCore,
							sessionManager.CurrentSession.OlxDevice.Name, this.sessionManager.CurrentSession.DeviceCommandService.DeviceConnectInfo.UniqueId);
						lastKnownResultId = measureCore.TestRecord.ResultId;
					}

					// The synced flag depends on fetch success alone, so a record skipped for an
					// unmatched TestId is still flagged as synced.
					olxDevice.SetUnsyncMeasureSyncedFlagAsync(unsyncedTest, measureCore != null && measureCore.ErrorCode == DataErrorCode.Success, token).Wait();
				}
			}
		}

		/// <summary>
		/// Passes this as the progress sink, so Report turns device progress into
		/// SyncJobProgression events.
		/// </summary>
		private void SendJob(IOlxDeviceCommandService deviceCommandService, CancellationToken token)
		{
			job = olxJobCreator.CreateJob(CurrentTest.TestFlowTestHandle.GetTestsEnumerator());
			messageHub.Publish(new SyncJobBeginning());
			deviceCommandService.SendJobAsync(job, this, token).Wait();
		}

		private void ModityTestInJob(ITestRecord unsyncedTest)
		{
			Guid testId;
			// A TestId that is not a GUID leaves testId as Guid.Empty, which matches only a job
			// test with an empty ID.
			Guid.TryParse(unsyncedTest.TestId, out testId);
			var doesTestInJobMatch = job.Tests.Any(test => test.TestId == testId);

			if (!doesTestInJobMatch) return;

			var testInJob = job.Tests.FirstOrDefault(test => test.TestId == testId);
			// Guid.Parse throws FormatException for a non-GUID ResultId; the sync then ends
			// through the general catch with an error event.
			testInJob.ResultId = Guid.Parse(unsyncedTest.ResultId);
			// The rating is cleared otherwise, so a job test keeps a rating only when its record
			// used the advisor.
			if (unsyncedTest.UseAdvisor)
			{
				testInJob.AdvisorRating = unsyncedTest.AdvisorRating;
			}
			else
			{
				testInJob.AdvisorRating = null;
			}
			testInJob.Verdict = unsyncedTest.Verdict;
			testInJob.ResultDateTime = unsyncedTest.Timestamp;
		}

		private void SyncErrorOccured()
		{
			messageHub.Publish(new SyncErrorOccured());
		}

		public virtual void Dispose()
		{
			DisposeCancellationTokenSource();
		}

		private void CreateNewCancellationTokenSource()
		{
			// Disposes the previous source, including the constructor's one on the first sync, so
			// an earlier Stop cannot cancel the new sync.
			DisposeCancellationTokenSource();
			cancellationTokenSource = new CancellationTokenSource();
		}

		private void DisposeCancellationTokenSource()
		{
			if (cancellationTokenSource != null)
			{
				cancellationTokenSource.Dispose();
				cancellationTokenSource = null;
			}
		}

		public void Report(DeviceCommandProgress value)
		{
			messageHub.Publish(new SyncJobProgression(value.Percentage));
		}

		/// <summary>
		/// Lists each test's UniqueId in Guid's default lowercase hyphenated form. Records are
		/// compared to these ordinally, so an uppercase or brace-wrapped TestId matches nothing.
		/// Like ReturnToCurrentTest, it reads Current right after Reset.
		/// </summary>
		private static List<string> SearchForTestInfo(IEnumerator<ITestInfo> testsEnumerator)
		{
			var testflowTestInfoList = new List<string>();
			testsEnumerator.Reset();
			do
			{
				testflowTestInfoList.Add(testsEnumerator.Current.TestProperties.UniqueId.ToString());
			} while (testsEnumerator.MoveNext());

			testsEnumerator.Dispose();
			return testflowTestInfoList;
		}

		private static bool IsUnsyncTestRecordExistsInTestInfoList(ITestRecord unsyncedTestRecord, List<string> testflowTestInfoList)
		{
			foreach (var testPropertiesInUnsyncedTest in testflowTestInfoList)
			{
				if (IsTestRecordAndTestInfoHasSameId(testPropertiesInUnsyncedTest, unsyncedTestRecord.TestId))
				{
					return true;
				}
			}

			return false;
		}

		private static bool IsTestRecordAndTestInfoHasSameId(string testPropertiesUniqueId, string testRecordTestId)
		{
			return string.CompareOrdinal(testPropertiesUniqueId, testRecordTestId) == 0;
		}

		/// <summary>
		/// Falls back to the enumerator's first test when no UniqueId matches the record's TestId.
		/// </summary>
		private ITestInfo GetTestInfoToSave(ITestFlowTestHandle testHandle, ITestRecord unsyncedTestRecord)
		{
			var testsEnumerator = testHandle.GetTestsEnumerator();
			testsEnumerator.Reset();
			ITestInfo currentTestInfoToSave = testsEnumerator.Current;

			do
			{
				if (IsTestRecordAndTestInfoHasSameId(testsEnumerator.Current.TestProperties.UniqueId.ToString(), unsyncedTestRecord.TestId))
				{
					currentTestInfoToSave = testsEnumerator.Current;
					break;
				}
			} while (testsEnumerator.MoveNext());

			return currentTestInfoToSave;
		}
	}
}
