/*
 * Loads measurement summaries from the result service and groups them by day for a grouped list.
 * The load runs only while a device session is open and the app is not in on-job mode. Each load
 * is wrapped in a new NotifyTaskCompletion that replaces MeasurementGroupList. Loads happen on
 * construction, on the refresh command, on session open, and on a switch to off-job mode when the
 * result service has a session. A closed session clears the loaded groups. Picking a measurement
 * makes it the current result, pushes the average-mode page and starts downloading that record.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Easy.MessageHub;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.Olx;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class MeasurementPageViewModel : BaseViewModel
    {
        #region Private
        /// <summary>
        /// These two names locate the measurements list inside the current page's view tree, so
        /// that NavigateToDetailsPage can disable scrolling on it.
        /// </summary>
        private const string measurementsListView = "MeasurementsListView";
        private const string measurementPageView = "MeasurementPageView";
        private readonly ApplicationStates appStates;
        private readonly IOffJobResultService resultService;
        private readonly IDeviceService deviceService;
        private IOlxSessionManager olxSessionManager;
        #endregion

        #region Public
        /// <summary>
        /// Property for the Title of the measurements page
        /// </summary>
        public string MeasurementPageTitle => Resources.Resources.Measurements;
     
        public ICommand GoToMeasurementDetailsPageTapped { get; private set; }

        public ICommand GoBack { get; set; }

        /// <summary>
        /// The whole wrapper is replaced on every refresh rather than updated, so the view has to
        /// bind through this property to pick up each new load.
        /// </summary>
        public NotifyTaskCompletion<ObservableCollection<MeasurementGroup>> MeasurementGroupList
        {
            get => Get<NotifyTaskCompletion<ObservableCollection<MeasurementGroup>>>();
            private set => Set(value);
        }

        /// <summary>
        /// Set by the list selection and also by OnCurrentMeasureUpdated, so the highlighted row
        /// follows next or previous swipes made on other pages.
        /// </summary>
        public ITestRecord SelectedMeasurement
        {
            get => Get<ITestRecord>();
            set => Set(value);
        }

        public string GroupName { private set; get; }

        public ICommand RefreshCommand { get; }
       
        public bool IsRefreshing
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public bool IsNoMeasurementViewVisible
        {
            get => Get<bool>();
            private set => Set(value);

        }
        #endregion

        #region Constructor

        public MeasurementPageViewModel(ApplicationStates appStates, IDeviceService deviceService, IOlxSessionManager olxSessionManager, IMessageHub messageHub, IOffJobResultService resultService) : base(messageHub)
        {
            this.appStates = appStates;
            this.resultService = resultService;
            this.deviceService = deviceService;
            this.olxSessionManager = olxSessionManager;

            // The load task starts here, inside the constructor, before any of the message
            // subscriptions below exist.
            MeasurementGroupList =  new NotifyTaskCompletion<ObservableCollection<MeasurementGroup>>(LoadMeasurementListAsync());
            GoToMeasurementDetailsPageTapped = new Command(NavigateToDetailsPage);
            GoBack = new Command(PopPage);

            RefreshCommand = new Command(RefreshMeasurementGroupList);

            Subscribe<OlxDeviceSessionClosed>(OnDeviceSessionClosed);
            Subscribe<OlxDeviceSessionOpened>(OnDeviceSessionOpen);
            Subscribe<OnCurrentMeasureUpdated>(OnCurrentMeasureUpdated);
            Subscribe<SwitchToOffJobMode>(OnSwitchToOffJobMode);
        IsNoMeasurementViewVisible = false;
        }

    private void OnSwitchToOffJobMode(SwitchToOffJobMode obj)
    {
      // A switch to off-job mode triggers a reload only if the result service already holds a
      // session.
      if(resultService.Session != null)
      {
        RefreshMeasurementGroupList();
      }
    }

    private void OnDeviceSessionOpen(OlxDeviceSessionOpened obj)
    {
      RefreshMeasurementGroupList();
    }

    #endregion

    #region Functional

    /// <summary>
    /// This method will use call the device service that is connected and sync the device for all the measure details.
    /// </summary>
    /// <returns></returns>
    public async Task<ObservableCollection<MeasurementGroup>> LoadMeasurementListAsync()
        {
            IsNoMeasurementViewVisible = false;

            // With no session or in on-job mode the method returns null without touching
            // IsRefreshing, so the wrapper's Result is null.
            if (olxSessionManager.CurrentSession == null || appStates.AppMode == ApplicationStates.ApplicationMode.Onjob)
            {
                return null;
            }
            IsRefreshing = true;
            // The background download sequence is stopped while the summary is fetched. It
            // restarts only if the result service still has a session after the await. Otherwise
            // null is returned, and the download stays stopped with IsRefreshing left true.
            resultService.StopDownloadSequence();

            var measurementList = await resultService.GetMeasurementSummaryAsync();
            if (resultService.Session != null)
            {
                // The empty-state view is shown when the summary is null or has no entries.
                IsNoMeasurementViewVisible = (measurementList == null || measurementList.Count == 0);
                resultService.StartDownloadSequence();
                IsRefreshing = false;
                return DivideListIntoGroup(measurementList);
            }
            
            return null;
        }

        void RefreshMeasurementGroupList()
        {
            MeasurementGroupList =  new NotifyTaskCompletion<ObservableCollection<MeasurementGroup>>(LoadMeasurementListAsync());
        }

        private async Task DisconnectCurrentSession()
        {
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

        /// <summary>
        /// Disables the list on the top page of the navigation stack before navigating away. Then
        /// it replaces the current result with a MeasureCore built from the selected record and
        /// pushes the average-mode page. The download call is not awaited, so navigation does not
        /// wait for it.
        /// </summary>
        private void NavigateToDetailsPage()
        {
      var contentPage = appStates.GetNavigationPage();
      var NavPage = contentPage.Navigation.NavigationStack.LastOrDefault();
            // Setting this to false to disable the Listview scroll. Once Listview is disabled, it will get enabled on page appearing. 
            var list = ((ContentView)NavPage?.FindByName(measurementPageView))?.FindByName<ListView>(measurementsListView);
            if (list != null)
                list.IsEnabled = false;

            resultService.CurrentResult = new MeasureCore(null, SelectedMeasurement);
            appStates.PushApplicationState(ApplicationStates.Page.AverageMode);
            resultService.DownloadSelectedTestRecordAsync(SelectedMeasurement);
        }

        /// <summary>
        /// Builds one group for each name in DayGroups.DayGroup, in that order. A measure joins a
        /// group when FindGroupName of its local timestamp equals the group name, ignoring case.
        /// Groups with no measures are left out, and a measure whose name matches no group is
        /// dropped. For example, if only "Today" and "Yesterday" have records, only those two
        /// groups are returned, with each group's records in the input list's order.
        /// </summary>
        private ObservableCollection<MeasurementGroup> DivideListIntoGroup(List<TestRecordModel> measureList)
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
        /// To handle the device gets disconnected
        /// </summary>
        /// <param name="obj"></param>
        private void OnDeviceSessionClosed(OlxDeviceSessionClosed obj)
        {
            // Result is null when the last load returned null or has not finished, and the
            // null-conditional skips clearing in that case. Clearing in place empties the
            // collection the view is already bound to.
            MeasurementGroupList.Result?.Clear();
            IsNoMeasurementViewVisible = false;
        }

        /// <summary>
        /// To highlight the background of measure details row based on the selection (swipe next / previous)
        /// </summary>
        /// <param name="obj"></param>
        private void OnCurrentMeasureUpdated(OnCurrentMeasureUpdated obj)
        {
            // When the current result is null, the previous selection stays.
            if(resultService.CurrentResult != null)
                 SelectedMeasurement = resultService.CurrentResult.TestRecord;
        }
        #endregion
    }
}
