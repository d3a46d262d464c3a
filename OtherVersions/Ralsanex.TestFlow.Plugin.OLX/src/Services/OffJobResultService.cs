/*
 * Keeps a local list of the device's off-job test records, downloads each measurement into a
 * per-device cache directory, loads cached ones back, and tracks which result is selected. Message
 * hub events drive it: a session opening creates the cache directory, a session closing stops
 * downloads and clears the list, and next/previous events move the selection.
 * StartDownloadSequence only works on records that GetMeasurementSummaryAsync has already merged
 * into the list. The summary, a single download and the background sequence share one cancellation
 * token source, and each cancels and replaces it before starting, so a new request stops the
 * running loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.Olm;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.Kernos;
using Ralsanex.Olx.Core;
using Ralsanex.Otdr;
using Microsoft.AppCenter.Crashes;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
	public class OffJobResultService : IOffJobResultService
	{

		#region Fields
		/// <summary>
		/// Hub subscription ids, kept so ClearSubscriptions can unsubscribe each one when the
		/// service is disposed.
		/// </summary>
		private readonly List<Guid> subscriptions = new List<Guid>();
				
		/// <summary>
		/// Only written by next/previous navigation, as the index into a snapshot of the record
		/// list.
		/// </summary>
		private int resultIndex;
		private readonly IOlxSessionManager sessionManager;
        private readonly ApplicationStates applicationStates;
		private MeasureCore currentResult;
		/// <summary>
		/// Last result that had a loaded measurement, or null; SelectSpecificElement reads its
		/// selected element position.
		/// </summary>
		private MeasureCore previousResult;
		private readonly IMessageHub messageHub;
		/// <summary>
		/// Shared by every download path. It is cancelled and then replaced, so tokens already
		/// handed out stay cancelled.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;
		private readonly IHostEnvironment hostEnvironment;
		private readonly IOlxStorage olxStorage;
		/// <summary>
		/// Cache directory for the connected device. Until CreateDirectoryForDevice sets it,
		/// IsMeasurementDownloaded reports false for every record.
		/// </summary>
		private string actualDevicePath;
		private List<TestRecordModel> measureList = new List<TestRecordModel>();
		
		#endregion
		
		#region Properties
	
		/// <summary>
		/// Session of the application
		/// </summary>
		public IOlxSession Session
		{
			get { return sessionManager.CurrentSession; }
		}
		
		/// <summary>
		/// Actual selected measurement result.
		/// </summary>
		public MeasureCore CurrentResult
		{
			get { return currentResult; }
			// The order matters. The old value is stored before it is overwritten, the element
			// selection is reapplied to the new value, and listeners are notified last.
			set
			{
				StorePreviousMeasurement();
				currentResult = value;
				SelectSpecificElement();
				messageHub.Publish(new OnCurrentMeasureUpdated());
			}
		}
		
		/// <summary>
		/// Returns a new list, so callers that iterate it are not affected when a summary merge
		/// later changes measureList.
		/// </summary>
		public List<ITestRecord> TestRecordList => measureList.ToList<ITestRecord>();
		#endregion 
		
		#region Constructor and destructor		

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

		#region Methods
		public void StartDownloadSequence()
		{
			// Cancels any running loop before its source is disposed and replaced.
			StopDownloadSequence();

			if (cancellationTokenSource != null)
			{
				cancellationTokenSource.Dispose();
				cancellationTokenSource = null;
				cancellationTokenSource = new CancellationTokenSource();
			}

			var token = cancellationTokenSource.Token;
			// Fire and forget. Cancellation ends the loop quietly, and any other exception is
			// reported to Crashes and stops the remaining downloads.
			Task.Run(async () =>
			{
				try
				{
					foreach (var item in TestRecordList)
					{
						// DownloadMeasurement skips records whose file already exists in the
						// cache, so only missing results hit the device.
						await DownloadMeasurement(item, token);
					}
				}
				catch (OperationCanceledException) { }
				catch (Exception exc)
				{
					Crashes.TrackError(exc);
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

		public async Task DownloadSelectedTestRecordAsync(ITestRecord selectedTestRecord)
		{
			// Sets the distance unit on the shared formatter before any result is shown.
			OtdrFormatter.CurrentFormatter.DistanceUnit = Unit.Kilometer;
			if (string.IsNullOrEmpty(actualDevicePath))
			{
				CreateDirectoryForDevice();
			}
			// Not cached: background downloading stops so this record downloads first, then the
			// sequence restarts for the rest. If the download returns null, CurrentResult is left
			// unchanged.
			if (IsMeasurementDownloaded(selectedTestRecord.ResultId) == false)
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
					if (cancellationTokenSource != null)
					{
						var measureCore = await DownloadMeasurement(selectedTestRecord, cancellationTokenSource.Token);
						if (measureCore != null) CurrentResult = measureCore;
						StartDownloadSequence();
					}
				}
				catch (OperationCanceledException) { }
				catch (Exception exc)
				{
					Crashes.TrackError(exc);
				}
			}
			else
			{
				try
				{
					// Cached: returns without loading if the shared source has already been
					// cancelled.
					if (cancellationTokenSource.IsCancellationRequested)
						return;

					OlmMeasurement testOlmMeasurement = null;

					var testRecordPath = Path.Combine(actualDevicePath, selectedTestRecord.ResultId);
					await Task.Run(() =>
					{
						testOlmMeasurement = olxStorage.LoadOlmMeasurement(testRecordPath);
					});

					if (testOlmMeasurement != null)
						CurrentResult = new MeasureCore(testOlmMeasurement, selectedTestRecord);
				}
				catch (OperationCanceledException) { }
				catch (Exception exc)
				{
					Crashes.TrackError(exc);
				}
			}
		}
		
		/// <summary>
		/// Loads from a caller-supplied path instead of the device cache directory. A null load
		/// leaves the current result unchanged.
		/// </summary>
		public  async Task ReadTestRecordFromFile(ITestRecord selectedTestRecord, string testRecordPath)
		{
			try
			{
				OlmMeasurement testOlmMeasurement = null;

				await Task.Run(() =>
				{
					testOlmMeasurement = olxStorage.LoadOlmMeasurement(testRecordPath);
				});

				if (testOlmMeasurement != null)
					CurrentResult = new MeasureCore(testOlmMeasurement, selectedTestRecord);
			}
			catch (OperationCanceledException) { }
			catch (Exception exc)
			{
				Crashes.TrackError(exc);
			}
		}

		public async Task<List<TestRecordModel>> GetMeasurementSummaryAsync()
		{
			try
			{
				StopDownloadSequence();
				if (cancellationTokenSource != null)
				{
					cancellationTokenSource.Dispose();
					cancellationTokenSource = null;
					cancellationTokenSource = new CancellationTokenSource();
				}

				var testList = await Session.DeviceCommandService.GetOffJobTestRecordsSummaryAsync(cancellationTokenSource.Token);

				// A null summary leaves the list as it is, and an empty summary clears it.
				if (testList != null)
				{
					// Merges by ResultId. For example, if the list holds A and B and the device
					// reports B and C, then A is removed and its cached file deleted, C is added,
					// and the list is re-sorted newest first.
					if (measureList.Count > 0 && testList.Count > 0)
					{
						var newTests =
							testList.Where(a => measureList.All(b => b.ResultId != a.ResultId)).ToList();

						var deletedTests = measureList.Where(y => testList.All(x => x.ResultId != y.ResultId)).ToList();

						measureList.RemoveAll(a => deletedTests.Contains(a));

						measureList.AddRange(newTests.ConvertAll(x => new TestRecordModel(x, IsMeasurementDownloaded(x.ResultId))));

						measureList = measureList.OrderByDescending(a => a.Timestamp).ToList();

						if (deletedTests.Count > 0) DeleteFiles(deletedTests);

					}
					else if (testList.Count > 0)
					{
						// First fill: the device records are sorted newest first before they are
						// wrapped.
						testList = testList.OrderByDescending(a => a.Timestamp).ToList();
						measureList.AddRange(testList.ConvertAll(x => new TestRecordModel(x, IsMeasurementDownloaded(x.ResultId))));
					}
					else measureList.Clear();
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception exc)
			{
				Crashes.TrackError(exc);
			}

			// Returns the field itself, not a copy, even when fetching failed.
			return measureList;
		}
		
		public string GetActualDevicePath()
		{
			var si = sessionManager.CurrentSession;
			// The subfolder is the BLE device name without its first four characters. Substring
			// throws if the name is shorter than that.
			var filesPath = Path.Combine(hostEnvironment.CacheFilesDirectory, si.BleDevice.Name.Substring(4));
			return filesPath;
		}
		
		#endregion
		
		#region Methods - private

		private async void SelectNextTestRecord(OnSelectNextMeasurement obj)
		{
			var list = TestRecordList;

			if (list == null || list.Count <= 0)
				return;

			// FindIndex gives -1 when the current record is missing, so "next" goes to index 0.
			// For example, with three records and the current one at index 2, the new index is 3
			// and nothing changes.
			resultIndex = list.FindIndex(a => a.ResultId == CurrentResult.TestRecord.ResultId) + 1;

			if (resultIndex < list.Count)
			{
				var testRecord = list[resultIndex];
				// A placeholder with no measurement shows the record at once. Because its
				// measurement is null, it does not replace previousResult.
				CurrentResult = new MeasureCore(null, testRecord);

				await DownloadSelectedTestRecordAsync(testRecord);
			}
		}

		private async void SelectPreviousTestRecord(OnSelectPreviousMeasurement obj)
		{
			var list = TestRecordList;

			if (list == null || list.Count <= 0)
				return;

			// For example, if the current record is at index 0 the new index is -1, and if it is
			// missing the index is -2. In both cases nothing is selected.
			resultIndex = list.FindIndex(a => a.ResultId == CurrentResult.TestRecord.ResultId) - 1;
			if (resultIndex >= 0)
			{
				var testRecord = list[resultIndex];
				CurrentResult = new MeasureCore(null, testRecord);

				await DownloadSelectedTestRecordAsync(testRecord);
			}
		}

		/// <summary>
		/// After this call no hub events reach the service.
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
			if (Directory.Exists(actualDevicePath) == false)
			{
				Directory.CreateDirectory(actualDevicePath);
			}
		}

		private async Task<MeasureCore> DownloadMeasurement(ITestRecord testRecord, CancellationToken cancellationToken)
		{
			// The token is checked again before the device call, because the cache lookup touches
			// the file system.
			cancellationToken.ThrowIfCancellationRequested();

			MeasureCore measureCore = null;

			if (IsMeasurementDownloaded(testRecord.ResultId) == false)
			{
				cancellationToken.ThrowIfCancellationRequested();

				measureCore = await Session.DeviceCommandService.GetMeasureAsync(testRecord, cancellationToken);

				if (measureCore != null)
				{
					try
					{
						// The file is named by ResultId in the cache directory, which is the same
						// path IsMeasurementDownloaded tests.
						var testRecordPath = Path.Combine(actualDevicePath, testRecord.ResultId);
						await Task.Run(() =>
						{
							olxStorage.SaveOlmMeasurement(measureCore.OlmMeasurement, testRecordPath, true);
						});
						// The record is marked synchronized only after the save succeeds. If the
						// save fails, the method returns null.
						SetMeasureSync(testRecord.ResultId);
					}
					catch (Exception exc)
					{
						measureCore = null;
						Crashes.TrackError(exc);
					}
				}
			}
			return measureCore;
		}

		private void SetMeasureSync(string resultId)
		{
			if (measureList == null || measureList.Count == 0)
				return;

			// Matches ResultId by ordinal comparison.
			var data = measureList.FirstOrDefault(m => string.CompareOrdinal(resultId, m.ResultId) == 0);

			if (data != null)
				data.IsSynchronized = true;
		}

		private void OnDeviceSessionOpened(OlxDeviceSessionOpened obj)
		{
			CreateDirectoryForDevice();
		}
		
		private void OnDeviceSessionClosed(OlxDeviceSessionClosed obj)
		{
			StopDownloadSequence();
			// In on-job mode the selected result is kept after the device disconnects.
			if (applicationStates.AppMode != ApplicationStates.ApplicationMode.Onjob)
				CurrentResult = null;
			measureList.Clear();
		}
		
		private void DeleteFiles(List<TestRecordModel> deletedTests)
		{
			// The file list is read once. Each deletion runs as a task that is not awaited, so
			// files may still exist when the method returns.
			var dir = new DirectoryInfo(actualDevicePath);
			var fileList = dir.GetFiles();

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
			if (string.IsNullOrEmpty(resultId) || string.IsNullOrEmpty(actualDevicePath))
			{
				return false;
			}
			return File.Exists(Path.Combine(actualDevicePath, resultId));
		}

		private void StorePreviousMeasurement()
		{
			// A result without a loaded measurement, such as a navigation placeholder, does not
			// replace previousResult.
			if (currentResult == null || (currentResult != null && currentResult.OlmMeasurement != null))
				previousResult = currentResult;
		}
		
		private void SelectSpecificElement()
		{
			// Passes NaN when there is no earlier selected element position.
			if (currentResult != null && currentResult.OlmMeasurement != null)
				currentResult.TryToSelectSpecificElement(previousResult?.SelectedLinkElement?.Position ?? double.NaN, false);
				
		}
		
		protected void Subscribe<T>(Action<T> action)
		{
			var sub = messageHub.Subscribe(action);
			subscriptions.Add(sub);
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
