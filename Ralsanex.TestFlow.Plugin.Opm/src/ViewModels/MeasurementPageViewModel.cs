/*
 * Keeps a day-grouped list of measurement results read from a connected OPM device, plus the flags
 * that drive the page's refresh, warning and download-failure popup. Message hub events drive it.
 * A session opening, a switch to off-job mode and the constructor all go through
 * GetMeasurementList, which asks the result service for a summary. The later
 * ResultSummaryAvailable event groups that summary and starts the download sequence, and a session
 * closing clears everything. Bound properties are changed through TaskRunner's UI-thread dispatch,
 * so the handlers can run on any thread.
 */
using Easy.MessageHub;
using Ralsanex.Mvvm;
using Ralsanex.Opm.BleDeviceApi;
using Ralsanex.Opm.Core;
using Ralsanex.TestFlow.Plugin.Opm.Events;
using Ralsanex.TestFlow.Plugin.Opm.Extensions;
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels
{
    using Resources = Ralsanex.TestFlow.Plugin.Opm.Resources.Resources;
    internal class MeasurementPageViewModel : Base.BaseViewModel
    {
        private readonly ApplicationStates appStates;
        private readonly IOffJobResultService resultService;
        private readonly IOpmSessionManager opmSessionManager;
        /// <summary>
        /// These two names locate the measurement list view inside the top page of the navigation
        /// stack.
        /// </summary>
        private const string MEASUREMENTS_LIST_VIEW = "MeasurementsListView";
        private const string MEASUREMENT_PAGE_VIEW = "MeasurementPageView";
        /// <summary>
        /// Set when the download-failure popup is shown. Cleared on each list load, on session open
        /// and on session close. While it is set, only failures for the result currently open raise
        /// the popup again.
        /// </summary>
        private bool isPopupDisplayed;
        /// <summary>
        /// ShowSyncWarning turns on when the device reports at least this many results. For
        /// example, 99 leaves it off and 100 turns it on.
        /// </summary>
        private const uint SYNC_WARNING_THRESHOLD = 100;
        public ICommand GoToMeasurementDetailsPageTapped { get; private set; }
        public ICommand GoBack { get; set; }

        public ObservableCollection<MeasurementGroup> MeasurementGroupList
        {
            get => Get<ObservableCollection<MeasurementGroup>>();
            private set => Set(value);
        }

        public ITestRecord SelectedMeasurement { get => Get<ITestRecord>(); set => Set(value); }

        public string GroupName { get; private set; }
        public ICommand RefreshCommand { get; }

        public bool IsRefreshing
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public bool ShowSyncWarning
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public bool IsNoMeasurementViewVisible
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public bool IsMeasurementSynchronizationComplete
        {
            get => Get<bool>();
            private set => Set(value);
        }

        /// <summary>
        /// Holds the result name that UnableToDownloadMessage inserts into its format string.
        /// </summary>
        public object UnableToDownloadResultName { get; set; }

        public MeasurementPageViewModel(
            ApplicationStates appStates,
            IOpmSessionManager opmSessionManager,
            IMessageHub messageHub,
            IOffJobResultService resultService) : base(messageHub)
        {
            this.appStates = appStates;
            this.resultService = resultService;
            this.opmSessionManager = opmSessionManager;
            GoToMeasurementDetailsPageTapped = new Command(NavigateToDetailsPage);
            GoBack = new Command(PopPage);
            RefreshCommand = new Command(RefreshMeasurementGroupList);
            ButtonOkCommand = new Command(OnButtonOkCommandClicked);

            Subscribe<OpmDeviceSessionClosed>(OnDeviceSessionClosed);
            Subscribe<OpmDeviceSessionOpened>(OnDeviceSessionOpen);
            Subscribe<OnCurrentMeasureUpdated>(OnCurrentMeasureUpdated);
            Subscribe<SwitchToOffJobMode>(OnSwitchToOffJobMode);
            Subscribe<ResultIdsAvailable>(OnResultIdsAvailable);
            Subscribe<MeasurementSynchronizationComplete>(OnMeasurementSynchronizationComplete);
            Subscribe<ResultSummaryAvailable>(OnResultSummaryAvailable);
            Subscribe<ResultDownloadFailed>(OnResultDownloadFailed);
            Subscribe<SwitchOutFromOffJobMode>(OnSwitchOutFromOffJobMode);
            ShowSyncWarning = false;
            IsRefreshing = false;
            IsNoMeasurementViewVisible = false;
            isPopupDisplayed = false;
            // Loads the list right away. With no session or in on-job mode, this only resets the
            // flags.
            GetMeasurementList();

        }

        /// <summary>
        /// Any exception is caught and ignored, so none leaves this async void handler.
        /// </summary>
        private async void OnSwitchOutFromOffJobMode(SwitchOutFromOffJobMode obj)
        {
            try
            {
                if (resultService.Session == null)
                {
                    return;
                }

                if (resultService.Session.MeasurementService != null)
                {

                    // Notifications are unregistered before the counters are reset, so no callback
                    // can update them after the reset.
                    await resultService.Session.MeasurementService.UnregisterNotifyCallbackAsync();
                    resultService.Session.MeasurementService.ResetAllCounters();
                }


            }
            catch (Exception)
            {
            }

        }

        private void OnResultIdsAvailable(ResultIdsAvailable obj)
        {
            if (this.resultService.Session == null)
            {
                return;
            }
            var noOfResults = this.resultService.Session.MeasurementService?.NumberOfResults;
            // When the measurement service is null this stays null, and a null compared with >= is
            // false, so the warning is hidden.
            uint? numberOfResults = noOfResults == null ? new uint?() : noOfResults.GetValueOrDefault();
            this.ShowSyncWarning = numberOfResults >=
                                   SYNC_WARNING_THRESHOLD;
        }

        private void OnButtonOkCommandClicked(object obj) => appStates.CurrentPopupPage = ApplicationStates.PopupPage.None;


        private void OnResultDownloadFailed(ResultDownloadFailed obj)
        {
            try
            {
                // The popup shows if none is showing yet, or if the failure is for the result now
                // open. When a popup is already up and CurrentResult is null, the exception is
                // caught and nothing is shown.
                if (!this.isPopupDisplayed || this.resultService.CurrentResult.TestRecord.Id == obj.ResultId)
                {
                    // The name is stored before the popup state changes, so the message reads it
                    // when the popup opens.
                    this.UnableToDownloadResultName = obj.ResultName;
                    appStates.CurrentPopupPage = ApplicationStates.PopupPage.ResultDownloadFailPopup;
                    isPopupDisplayed = true;
                }
            }
            catch (Exception)
            {
            }
        }
        private void OnResultSummaryAvailable(ResultSummaryAvailable obj)
        {
            // Builds the list on the calling thread and assigns it on the UI thread. The list can
            // be null when the session has gone.
            var list = LoadResultSummaryByGroupList();
            TaskRunner.Current.RunOnUiThread(() => MeasurementGroupList = list);
        }

        /// <summary>
        /// Returns the grouped list, an empty collection after any exception, or null when the
        /// result service has no session.
        /// </summary>
        private ObservableCollection<MeasurementGroup> LoadResultSummaryByGroupList()
        {
            List<TestRecordModel> resultList;
            try
            {
                resultList = this.resultService.UpdateResultSummaryList();

                if (this.resultService.Session != null)
                {
                    // The download sequence is started from the UI thread once the summary list
                    // has been updated, and refreshing ends at that point.
                    TaskRunner.Current.RunOnUiThread(() =>
                    {
                        IsNoMeasurementViewVisible = resultList == null || resultList.Count == 0;

                        this.resultService.StartDownloadSequence();
                        IsRefreshing = false;
                        ShowSyncWarning = false;
                    });
                    // Grouping runs here while the queued UI work waits. A null resultList makes
                    // the LINQ call in DivideListIntoGroup throw, which lands in the catch and
                    // yields an empty collection.
                    return DivideListIntoGroup(resultList);
                }
            }
            catch (Exception)
            {
                TaskRunner.Current.RunOnUiThread(() => IsRefreshing = false);
                return new ObservableCollection<MeasurementGroup>();
            }
            return null;
        }

        private void OnMeasurementSynchronizationComplete(MeasurementSynchronizationComplete obj) =>
            TaskRunner.Current.RunOnUiThread(() =>
            {
                IsMeasurementSynchronizationComplete = true;
            });

        /// <summary>
        /// Refreshes only when the result service holds a session.
        /// </summary>
        private void OnSwitchToOffJobMode(SwitchToOffJobMode obj)
        {
            if (this.resultService.Session != null)
            {
                RefreshMeasurementGroupList();
            }
        }

        private void OnDeviceSessionOpen(OpmDeviceSessionOpened obj)
        {
            TaskRunner.Current.RunOnUiThread(() => this.isPopupDisplayed = false);
            RefreshMeasurementGroupList();
        }

        /// <summary>
        /// Resets the popup, empty-view and sync flags, then stops when there is no session or the
        /// app is in on-job mode. Otherwise it marks refreshing, clears the list and requests a
        /// summary. The new list arrives later through ResultSummaryAvailable.
        /// </summary>
        private void GetMeasurementList()
        {
            try
            {
                TaskRunner.Current.RunOnUiThread(() =>
                    {
                        this.isPopupDisplayed = false;
                        IsNoMeasurementViewVisible = false;
                        IsMeasurementSynchronizationComplete = false;
                    });
                // The flag reset above is queued before this check, so it happens even when the
                // method returns early.
                if (opmSessionManager.CurrentSession == null ||
                    appStates.AppMode == ApplicationStates.ApplicationMode.Onjob)
                {
                    return;
                }

                TaskRunner.Current.RunOnUiThread(() =>
                {
                    IsRefreshing = true;
                    ShowSyncWarning = false;
                    MeasurementGroupList?.Clear();
                });
                this.resultService.GetMeasurementSummary();
            }
            catch (Exception)
            {
            }
        }

        private void RefreshMeasurementGroupList() => GetMeasurementList();

        /// <summary>
        /// Hides the empty-list view, then asks the session's OPM device to disconnect its BLE
        /// device. It does nothing when there is no session.
        /// </summary>
        private async Task DisconnectCurrentSession()
        {
            if (opmSessionManager.CurrentSession != null)
            {
                TaskRunner.Current.RunOnUiThread(() => IsNoMeasurementViewVisible = false);
                await opmSessionManager.CurrentSession.OpmDevice.DisconnectAsync(
                    opmSessionManager.CurrentSession.BleDevice);
            }
        }

        private void PopPage() => appStates.PopApplicationState();

        private void NavigateToDetailsPage()
        {
            try
            {
                // The list view is disabled so it takes no further taps while the details page
                // opens.
                var listView = appStates.GetNavigationPage().Navigation.NavigationStack.LastOrDefault()
                    .FindByName<ContentView>(MEASUREMENT_PAGE_VIEW).FindByName<ListView>(MEASUREMENTS_LIST_VIEW);

                if (listView != null)
                {
                    listView.IsEnabled = false;
                }
                // CurrentResult is set before the page push and the download, so the result page
                // and the download-failure check both see the selected record.
                resultService.CurrentResult = new MeasureCore(null, SelectedMeasurement);
                appStates.PushApplicationState(ApplicationStates.Page.OffJobResultPage);
                resultService.DownloadSelectedTestRecordAsync(SelectedMeasurement);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Walks the day group names in their defined order. Each measure goes into the group whose
        /// name matches, ignoring case, the name FindGroupName gives for its DateTime. Empty groups
        /// are dropped, and measures that match no name appear in no group.
        /// </summary>
        private ObservableCollection<MeasurementGroup> DivideListIntoGroup(List<TestRecordModel> measureList)
        {
            var measurementGroups = new ObservableCollection<MeasurementGroup>();
            var dayGroups = new DayGroups();
            foreach (var groupName in dayGroups.DayGroup)
            {
                MeasurementGroup group =
                    new MeasurementGroup(groupName, groupName);
                measureList.Where(
                    measure =>
                            string.Equals(dayGroups.FindGroupName(measure.DateTime), groupName, StringComparison.CurrentCultureIgnoreCase))
                    .ToList()
                    .ForEach(x => group.Add(x));
                if (group.Count > 0)
                {
                    measurementGroups.Add(group);
                }
            }

            return measurementGroups;
        }

        public ICommand ButtonOkCommand { get; }

        public string MeasurementWarningMessageLong => Resources.MeasurementWarningMessageLong;

        public string MeasurementWarningMessageShort => Resources.MeasurementWarningMessageShort;

        public string UnableToDownloadTitle => Resources.UnableToDownloadTitle;

        /// <summary>
        /// Builds the failure message by inserting the stored result name into the resource format
        /// string.
        /// </summary>
        public string UnableToDownloadMessage => string.Format(Resources.UnableToDownloadMessage, UnableToDownloadResultName);

        public string ButtonOk => Resources.Ok;

        /// <summary>
        /// Clears the list and selection, stops refreshing, hides the warning and marks
        /// synchronization complete, all on the UI thread. Then any open popups are closed on the
        /// main thread.
        /// </summary>
        private void OnDeviceSessionClosed(OpmDeviceSessionClosed obj)
        {
            TaskRunner.Current.RunOnUiThread(() =>
            {
                this.MeasurementGroupList?.Clear();
                IsNoMeasurementViewVisible = false;
                IsMeasurementSynchronizationComplete = true;
                SelectedMeasurement = null;
                IsRefreshing = false;
                ShowSyncWarning = false;
                isPopupDisplayed = false;
            });
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAllAsync();
                }
            });
        }
        /// <summary>
        /// Copies the open result's record into SelectedMeasurement, so the list selection follows
        /// the result being shown. Exceptions are ignored.
        /// </summary>
        private void OnCurrentMeasureUpdated(OnCurrentMeasureUpdated obj)
        {
            try
            {
                if (resultService.CurrentResult != null)
                {
                    SelectedMeasurement = resultService.CurrentResult.TestRecord;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
