/*
 * Drives the measurement list page outside on-job mode: LoadMeasurementListAsync fetches
 * measurement summaries from the result service and groups them by day label. The running task is
 * exposed through a NotifyTaskCompletion that the page binds to. Hub messages for an opened
 * session or a switch to off-job mode reload the list by replacing that wrapper, and a closed
 * session clears the shown groups. Loading pauses the service's download sequence while summaries
 * are fetched. Choosing a measurement makes it the service's current result, opens the
 * average-mode page and starts downloading that record.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using Easy.MessageHub;

    using Interaction;

    using Ralsanex.Olx.Core.Models;
    using Ralsanex.Olx.DeviceApi;
    using Ralsanex.TestFlow.Plugin.Olx;

    using Model;

    using Services;

    using ViewModels.Base;

    using Xamarin.Forms;

    using Events;

    using Extensions;

    public partial class MeasurementPageViewModel : BaseViewModel
    {
        #region Members
        /// <summary>
        /// Element names looked up with FindByName to reach the list view on the top page of the
        /// navigation stack.
        /// </summary>
        private const string measurementsListView = "MeasurementsListView";
        private const string measurementPageView = "MeasurementPageView";

        private readonly ApplicationStates appStates;
        private readonly IOffJobResultService resultService;
        private readonly IDeviceService deviceService;
        private IOlxSessionManager olxSessionManager;
        #endregion

        #region Properties
        public string MeasurementPageTitle => Resources.Resources.Measurements;
        public ICommand GoToMeasurementDetailsPageTapped { get; private set; }
        public ICommand GoBack { get; set; }

        /// <summary>
        /// go a grouped list of measurementGroup by dates.
        /// </summary>
        public NotifyTaskCompletion<ObservableCollection<MeasurementGroup>> MeasurementGroupList
        {
            get => Get<NotifyTaskCompletion<ObservableCollection<MeasurementGroup>>>();
            private set
            {
                Set<NotifyTaskCompletion<ObservableCollection<MeasurementGroup>>>(value);
            }
        }

        public ITestRecord SelectedMeasurement
        {
            get => Get<ITestRecord>();
            set
            {
                Set<ITestRecord>(value);
            }
        }

        public string GroupName { get; private set; }

        public ICommand RefreshCommand { get; }

        public bool IsRefreshing
        {
            get => Get<bool>();
            private set
            {
                Set<bool>(value);
            }
        }

        public bool IsNoMeasurementViewVisible
        {
            get => Get<bool>();
            private set
            {
                Set<bool>(value);
            }
        }

        #endregion

        public MeasurementPageViewModel(ApplicationStates appStates, IDeviceService deviceService,
            IOlxSessionManager olxSessionManager, IMessageHub messageHub, IOffJobResultService resultService)
            : base(messageHub)
        {
            this.appStates = appStates;
            this.resultService = resultService;
            this.deviceService = deviceService;
            this.olxSessionManager = olxSessionManager;
            // The first load starts here. The async method runs synchronously until its first
            // await, so the no-session early return completes during construction.
            MeasurementGroupList = new NotifyTaskCompletion<ObservableCollection<MeasurementGroup>>(LoadMeasurementListAsync());
            GoToMeasurementDetailsPageTapped = new Command(NavigateToDetailsPage);
            GoBack = new Command(PopPage);
            RefreshCommand = new Command(RefreshMeasurementGroupList);

            // Registered through the base class so Dispose unsubscribes them.
            Subscribe<OlxDeviceSessionClosed>(OnDeviceSessionClosed);
            Subscribe<OlxDeviceSessionOpened>(OnDeviceSessionOpen);
            Subscribe<OnCurrentMeasureUpdated>(OnCurrentMeasureUpdated);
            Subscribe<SwitchToOffJobMode>(OnSwitchToOffJobMode);

            IsNoMeasurementViewVisible = false;
        }

        private void OnSwitchToOffJobMode(SwitchToOffJobMode obj)
        {
            // Reloads only when the result service has a session; otherwise the shown list stays
            // as it is.
            if (resultService.Session != null)
            {
                RefreshMeasurementGroupList();
            }
        }

        private void OnDeviceSessionOpen(OlxDeviceSessionOpened obj)
        {
            RefreshMeasurementGroupList();
        }

        public async Task<ObservableCollection<MeasurementGroup>> LoadMeasurementListAsync()
        {
            IsNoMeasurementViewVisible = false;

            // Without a device session, or in on-job mode, the task completes with null and
            // IsRefreshing is left untouched.
            if (olxSessionManager.CurrentSession == null || appStates.AppMode == ApplicationStates.ApplicationMode.Onjob)
            {
                return null;
            }

            IsRefreshing = true;

            // Downloads are paused while summaries are fetched. If the session ended during the
            // await, null is returned and the sequence stays stopped.
            resultService.StopDownloadSequence();

            var measurements = await resultService.GetMeasurementSummaryAsync();

            if (resultService.Session != null)
            {
                // A null or empty summary list shows the no-measurement view.
                IsNoMeasurementViewVisible = measurements == null || measurements.Count == 0;
                resultService.StartDownloadSequence();
                IsRefreshing = false;
                return DivideListIntoGroup(measurements);
            }

            return null;
        }

        /// <summary>
        /// Builds one group per label from DayGroups.DayGroup, in that order, holding the
        /// measurements whose local timestamp FindGroupName maps to that label, both lowercased
        /// before comparing. Empty groups are dropped, and measurements keep their list order.
        /// Example: if measurements map only to the first and third labels, two groups result and
        /// the second label is absent. A measurement whose name matches no label is left out.
        /// </summary>
        private ObservableCollection<MeasurementGroup> DivideListIntoGroup(System.Collections.Generic.List<TestRecordModel> measureList)
        {
            var measurementGroupsList = new ObservableCollection<MeasurementGroup>();
            var dayGroup = new DayGroups();

            foreach (var grp in dayGroup.DayGroup)
            {
                var MeasureGroup = new MeasurementGroup(grp, grp);
                measureList.Where(measure => dayGroup.FindGroupName(measure.Timestamp.ToLocalTime()).ToLower() == grp.ToLower()).ToList()
                                                                                                                  .ForEach(MeasureGroup.Add);
                if (MeasureGroup.Count > 0)
                    measurementGroupsList.Add(MeasureGroup);
            }
            return measurementGroupsList;
        }

        /// <summary>
        /// Update groupedMeasurementList
        /// </summary>
        private void RefreshMeasurementGroupList()
        {
            // A new wrapper starts a new load, and setting the property lets the page see it. The
            // previous load is left to finish on its own.
            MeasurementGroupList = new NotifyTaskCompletion<ObservableCollection<MeasurementGroup>>(LoadMeasurementListAsync());
        }

        private async Task DisconnectCurrentSession()
        {
            // Disconnects the session's BleDevice through its OlxDevice when a session exists.
            if (olxSessionManager.CurrentSession != null)
            {
                IsNoMeasurementViewVisible = false;
                await olxSessionManager.CurrentSession.OlxDevice.DisconnectAsync(olxSessionManager.CurrentSession.BleDevice);
            }
        }

        private void PopPage()
        {
            appStates.PopApplicationState();
        }

        private void NavigateToDetailsPage()
        {
            // The ?. chain leaves listView null when the top page or either named view is missing,
            // and then nothing is disabled. Disabling the list keeps it from taking further taps
            // while the details page opens.
            var listView = appStates.GetNavigationPage().Navigation.NavigationStack.LastOrDefault()
                                     ?.FindByName<ContentView>(measurementPageView)
                                     ?.FindByName<ListView>(measurementsListView);

            if (listView != null)
            {
                listView.IsEnabled = false;
            }

            // CurrentResult is set before the page push so the average-mode page finds the
            // selected record. The download is started without awaiting it.
            resultService.CurrentResult = new MeasureCore(null, SelectedMeasurement);
            appStates.PushApplicationState(ApplicationStates.Page.AverageMode);
            resultService.DownloadSelectedTestRecordAsync(SelectedMeasurement);
        }

        #region Messages
        private void OnDeviceSessionClosed(OlxDeviceSessionClosed obj)
        {
            // The ?. skips the clear when the wrapper holds no result.
            MeasurementGroupList.Result?.Clear();
            IsNoMeasurementViewVisible = false;
        }

        private void OnCurrentMeasureUpdated(OnCurrentMeasureUpdated obj)
        {
            // Keeps the selection in step with the service's current result; a null result leaves
            // the selection unchanged.
            if (resultService.CurrentResult != null)
            {
                SelectedMeasurement = resultService.CurrentResult.TestRecord;
            }
        }
        #endregion
    }
}
