/*
 * Mirrors the discovery service's nearby-device collection into an ordered list of DeviceViewModel
 * entries for the view, and reacts to scan, Bluetooth, location, connection and session messages
 * from the message hub. The constructor registers the message subscriptions and the
 * CollectionChanged handler. Most handlers marshal property updates onto the main thread with
 * Device.BeginInvokeOnMainThread. The shared flags isAnyOpmConnecting and isConnectionCancelled
 * gate connection attempts: selecting a device stops scanning and connects only when no connection
 * is in progress, and the completion message clears the flag. Scan and StopScan turn a
 * BluetoothDisabledException into an alert, and Dispose detaches the collection handler and
 * disposes the listed view models.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Easy.MessageHub;
using IocFramework;
using Ralsanex.Opm.Core;
using Ralsanex.Opm.BleDeviceApi;
using Ralsanex.TestFlow.Plugin.Opm.Commands;
using Ralsanex.TestFlow.Plugin.Opm.Extensions;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.Resources;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
using Ralsanex.TestFlowMobile.SDK;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels
{
    public class DeviceListViewModel : BaseViewModel, IAsyncInitialization
    {
        private readonly IOpmSessionManager sessionManager;
        private readonly IDeviceService deviceService;
        private readonly IDeviceDiscoveryService deviceDiscoveryService;
        private readonly IDeviceConnectionService deviceConnectionService;
        /// <summary>
        /// Same instance as deviceDiscoveryService.NearbyDevices, kept so Dispose unsubscribes from
        /// the collection the handler was attached to.
        /// </summary>
        private readonly ObservableCollection<INearbyDevice> nearbyDevices;
        private readonly IMessageHub messageHub;
        private readonly ApplicationStates appStates;
        private readonly ILocationService locationService;
        /// <summary>
        /// When true, the next connection-completed message only resets it and skips the alert and
        /// connected-state update.
        /// </summary>
        private bool isConnectionCancelled;
        /// <summary>
        /// Set when a connection starts, and cleared on completion, on any Bluetooth status change,
        /// and when a session opens with Bluetooth on. While it is true, SetUpConnection does
        /// nothing, so a second tap cannot start a parallel connection.
        /// </summary>
        private bool isAnyOpmConnecting;

        #region Properties

        public RangeObservableCollection<DeviceViewModel> OpmDevices
        {
            get => Get<RangeObservableCollection<DeviceViewModel>>();
            private set => Set(value);
        }

        public bool IsRefreshing
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public bool IsConnected
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public bool IsBluetoothStateOn
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public bool IsLocationDisabled
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public string StateText
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string LocationDisableInformationText => Resources.Resources.LocationDisabled;

        public string OpticalXplorerHeader => Resources.Resources.OpticalPowerExpertPx1;

        public bool IsNotConnectedViewVisible
        {
            get => Get<bool>();
            private set => Set(value);
        }

        #endregion

        public IAsyncCommand RefreshCommand { get; }

        public IAsyncCommand SelectDeviceCommand { get; }

        /// <summary>
        /// Holds the most recent Scan task started by a handler; it is replaced on each
        /// Bluetooth-on change and each session close.
        /// </summary>
        public Task Initialization { get; set; }

        /// <summary>
        /// Holds the StopScan task started when a session closes.
        /// </summary>
        public Task TaskStopScan { get; set; }

        public string NoDevicesFoundMessageShort => Resources.Resources.NoDevicesFoundMessageShort;

        public string NoDevicesFoundMessageLong => Resources.Resources.NoDevicesFoundMessageLong;

        public bool IsDeviceNotFoundMessageDisplayed
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public DeviceListViewModel(IMessageHub messageHub, IDeviceDiscoveryService deviceDiscoveryService, 
            IDeviceConnectionService deviceConnectionService, IDeviceService deviceService, ApplicationStates appStates,
            ILocationService locationService, IOpmSessionManager sessionManager)
            : base(messageHub)
        {
            this.messageHub = messageHub;
            this.deviceDiscoveryService = deviceDiscoveryService;
            this.deviceConnectionService = deviceConnectionService;
            this.deviceService = deviceService;
            this.appStates = appStates;
            this.locationService = locationService;
            this.sessionManager = sessionManager;
            IsDeviceNotFoundMessageDisplayed = false;
            OpmDevices = new RangeObservableCollection<DeviceViewModel>();
            // Initial Bluetooth state and warning text come from the discovery service; later
            // changes arrive through OpmBleStatusChanged.
            IsBluetoothStateOn = deviceDiscoveryService.IsBleOn;
            StateText = GetStatusText(deviceDiscoveryService.GetBleStatus());
            isConnectionCancelled = false;
            isAnyOpmConnecting = false;
            IsConnected = false;
            RefreshCommand = new AsyncCommand(Scan);
            SelectDeviceCommand = new AsyncCommand<DeviceViewModel>(SetUpConnection);
            Subscribe<OpmScanStarted>(OnScanStarted);
            Subscribe<OpmScanStopped>(OnScanStopped);
            Subscribe<OpmBleStatusChanged>(OnBleStatusChanged);
            Subscribe<OpmDeviceConnectionStarted>(OnDeviceConnectionStarted);
            Subscribe<OpmDeviceConnectionCompleted>(OnDeviceConnectionCompleted);
            Subscribe<OpmDeviceSessionOpened>(OnDeviceSessionOpened);
            Subscribe<OpmDeviceSessionClosed>(OnDeviceSessionClosed);
            Subscribe<LocationEnableChanged>(OnLocationEnableChanged);
            // The handler is attached after the message subscriptions are in place.
            nearbyDevices = deviceDiscoveryService.NearbyDevices;
            nearbyDevices.CollectionChanged += OnNearbyDevicesCollectionChanged;
            IsNotConnectedViewVisible = false;
        }

        private void CheckLocationEnabled()
        {
            // The flag feeds the location warning and the no-device message checks in
            // OnScanStopped and OnLocationEnableChanged.
            Device.BeginInvokeOnMainThread(() => { IsLocationDisabled = ! locationService.IsLocationEnabled; });
        }

        private void OnBleStatusChanged(OpmBleStatusChanged bleStatusChanged)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The Bluetooth indicators and the connecting flag are updated even when the rest
                // of the handler returns early.
                IsBluetoothStateOn = deviceDiscoveryService.IsBleOn;
                StateText = GetStatusText(bleStatusChanged.BleStatus);
                isAnyOpmConnecting = false;

                // With no active test flow, nothing beyond the indicator update happens.
                if (appStates.TestFlowHandle == null)
                {
                    return;
                }

                var activityCode = appStates.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.CurrentExtensionName);
                // The scan or teardown below runs only when the current extension name matches the
                // OpticalPowerMeter resource exactly, by ordinal comparison.
                if (string.CompareOrdinal(Resources.Resources.OpticalPowerMeter, activityCode) != 0)
                {
                    return;
                }
                
                if (IsBluetoothStateOn)
                {
                    // Bluetooth turning on restarts discovery.
                    Initialization = Scan();
                }
                else
                {
                    // Bluetooth off tears down in order: stop any scan, mark disconnected, close
                    // the session and local report, reset navigation, then drop and dispose the
                    // device view models.
                    IsDeviceNotFoundMessageDisplayed = false;
                    if (IsRefreshing)
                    {
                        // Passing false asks the service not to flag the no-device alert; the task
                        // is not awaited.
                        deviceDiscoveryService.StopScanAsync(false);
                    }

                    if (deviceService.IsDeviceConnected)
                    {
                        IsConnected = false;
                        deviceService.IsDeviceConnected = false;
                    }

                    if (sessionManager.CurrentSession != null)
                    {
                        sessionManager.CloseSession();
                    }

                    var fileService = Factory.IocInstance.Get<IFileService>();
                    fileService.CloseLocalReport();

                    appStates.ResetNavigationStack();

                    // The items are copied before Clear so they can still be disposed after
                    // leaving the bound collection.
                    var itemsToDispose = OpmDevices.ToList();
                    OpmDevices.Clear();
                    DisposeViewModels(itemsToDispose);
                }
            });
        }


        private static string GetStatusText(BleStatus bleStatus)
        {
            // Any status other than Off shows the unavailable warning.
            return bleStatus == BleStatus.Off ? Resources.Resources.BleStatusOffWarning : Resources.Resources.BleStatusUnavailableWarning;
        }

        #region Nearby Devices Events

        private void OnNearbyDevicesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // A Reset carries no OldItems, so the whole list is dropped and disposed here.
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    var itemsToDispose = OpmDevices.ToList();
                    OpmDevices.Clear();
                    DisposeViewModels(itemsToDispose);
                }

                if (e.OldItems != null)
                {
                    // Every removed model must have a view model with a matching Id, because First
                    // throws when none matches.
                    var oldDeviceVms = e.OldItems
                        .Cast<INearbyDevice>()
                        .Select(model => OpmDevices.First(viewModel => viewModel.Id.Equals(model.Uuid))).ToList();
                    OpmDevices.RemoveRange(oldDeviceVms);
                    DisposeViewModels(oldDeviceVms);
                }

                if (e.NewItems != null)
                {
                    // New models are wrapped in fresh view models and merged in place, then the
                    // collection is rebuilt sorted by LastConnectionTimestamp descending.
                    // OrderByDescending is stable, so entries with equal timestamps keep the order
                    // the merge produced.
                    AddNewItemsInOrderedList(OpmDevices, e.NewItems.Cast<INearbyDevice>().Select(CreateDeviceViewModel));
                    OpmDevices = new RangeObservableCollection<DeviceViewModel>(OpmDevices.OrderByDescending(d => d.LastConnectionTimestamp));
                }
            });
        }

        /// <summary>
        /// Inserts each new item into the list in place. An item whose Id is already listed
        /// replaces that entry, so a device seen again does not grow the list. A timestamped item
        /// goes before the first item with an older or null timestamp. Otherwise it goes before the
        /// first item whose name sorts after it ordinally, and failing both it is appended.
        /// Example: [A(10:00), C(null)] plus B(null) gives [A, B, C].
        /// </summary>
        private static void AddNewItemsInOrderedList(RangeObservableCollection<DeviceViewModel> orderedList, IEnumerable<DeviceViewModel> newItems)
        {
            foreach (var newItem in newItems)
            {
                // Replacing by Id keeps one entry per device, so a device reported again takes its
                // old position.
                var existingIndex = orderedList.ToList().FindIndex(existing => existing.Id == newItem.Id);
                if (existingIndex >= 0)
                {
                    orderedList[existingIndex] = newItem;
                    continue;
                }
                bool inserted = false;
                for (int i = 0; i < orderedList.Count; i++)
                {
                    var item = orderedList[i];
                    if (item.Id == newItem.Id)
                    {
                        orderedList[i] = newItem;
                        inserted = true;
                        break;
                    }
                    // Example: a new item stamped 10:05 meets an item stamped 10:00 and is
                    // inserted before it. An untimestamped new item never passes this test.
                    if (newItem.LastConnectionTimestamp != null && (item.LastConnectionTimestamp == null ||
                        newItem.LastConnectionTimestamp > item.LastConnectionTimestamp))
                    {
                        orderedList.Insert(i, newItem);
                        inserted = true;
                        break;
                    }

                    // This name test also runs against timestamped items that the timestamp test
                    // passed over, so a name-ordered item can land among them. The caller's
                    // timestamp sort then reorders the list.
                    if (string.Compare(newItem.Name, orderedList[i].Name, StringComparison.Ordinal) < 0)
                    {
                        orderedList.Insert(i, newItem);
                        inserted = true;
                        break;
                    }
                }

                if (!inserted)
                {
                    orderedList.Add(newItem);
                }
            }
        }

        #endregion

        #region Opm Scan Events

        private void OnScanStarted(OpmScanStarted e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // IsRefreshing follows the service's scan messages rather than the command, so
                // scans started elsewhere also show as refreshing.
                IsRefreshing = true;
                IsDeviceNotFoundMessageDisplayed = false;
            });
        }

        private void OnScanStopped(OpmScanStopped e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                IsRefreshing = false;
                // The no-device message needs all of these: an empty list, a scan that asked for
                // the alert, location enabled and Bluetooth on.
                if (OpmDevices != null && OpmDevices.Count == 0 && e.DisplayNoDeviceFoundAlert && !IsLocationDisabled && IsBluetoothStateOn)
                {
                    IsDeviceNotFoundMessageDisplayed = true;
                }
            });
        }

        #endregion

        #region Opm Connection Events

        private void OnDeviceConnectionStarted(OpmDeviceConnectionStarted e)
        {
            // Set directly on the message thread, without marshalling, so SetUpConnection sees it
            // at once.
            isAnyOpmConnecting = true;
        }

        private void OnDeviceConnectionCompleted(OpmDeviceConnectionCompleted e)
        {
            isAnyOpmConnecting = false;
            // A cancelled attempt is consumed here, and the flag is reset for the next connection.
            if (isConnectionCancelled)
            {
                isConnectionCancelled = false;
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!e.Connected)
                {
                    // When the event has no device, the generic Px1 resource is used in the
                    // message.
                    var message = string.Format(Resources.Resources.Px1ConnectionError, e.OpmDevice != null ? e.OpmDevice.Name : Resources.Resources.Px1);
                    await appStates.DisplayAlert(Resources.Resources.ConnectionProblem, message, Resources.Resources.Ok);
                    // A failed connection shows the alert and restarts discovery before the
                    // disconnected state is recorded.
                    await Scan();
                    IsConnected = false;
                    deviceService.IsDeviceConnected = false;
                }
                else
                {
                    IsConnected = true;
                    deviceService.IsDeviceConnected = true;
                }
            });
        }

        private void OnDeviceSessionOpened(OpmDeviceSessionOpened e)
        {
            // The returned task is not awaited, so the handler returns before clearing finishes.
            ClearNearbyDevices();
        }

        private void OnDeviceSessionClosed(OpmDeviceSessionClosed e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsConnected = false;
                // Both tasks start back to back; the scan call does not wait for the stop to
                // complete.
                TaskStopScan = StopScan();
                Initialization = Scan();
            });
        }

        private void OnLocationEnableChanged(LocationEnableChanged locationEnableChanged)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Location changes affect the view only on Android.
                if (Device.RuntimePlatform == Device.Android)
                {
                    IsLocationDisabled = !locationEnableChanged.IsEnabled;
                    if (IsLocationDisabled)
                    {
                        // The no-device message is hidden while location is off and shown again on
                        // re-enable if the list is still empty and Bluetooth is on.
                        IsDeviceNotFoundMessageDisplayed = false;
                    }
                    else if(OpmDevices != null && OpmDevices.Count == 0 && IsBluetoothStateOn)
                    {
                        IsDeviceNotFoundMessageDisplayed = true;
                    }
                }
            });
        }

        #endregion

        private async Task ClearNearbyDevices()
        {
            // With Bluetooth off, the device is disconnected before the list is cleared; with it
            // on, only the connecting flag is reset.
            if (! IsBluetoothStateOn)
            {
                await deviceService.DisconnectAsync();
            }
            else
            {
                isAnyOpmConnecting = false;
            }

            deviceDiscoveryService.ClearNearbyDevices();
        }

        private async Task SetUpConnection(DeviceViewModel device)
        {
            // Only one attempt runs at a time; while a connection is in progress, a tap is
            // ignored.
            if (!isAnyOpmConnecting)
            {
                // Scanning stops without the no-device alert before the flag is raised and the
                // device view model connects.
                await deviceDiscoveryService.StopScanAsync(false);
                isAnyOpmConnecting = true;
                await device.Connect();
            }
        }

        private static void DisposeViewModels(IEnumerable<BaseViewModel> viewModels)
        {
            foreach (var viewModel in viewModels)
            {
                viewModel.Dispose();
            }
        }

        private DeviceViewModel CreateDeviceViewModel(INearbyDevice device)
        {
            return new DeviceViewModel(messageHub, deviceConnectionService, device);
        }

        /// <summary>
        /// The location check runs first, so IsLocationDisabled is updated before the scan's stop
        /// message is handled.
        /// </summary>
        internal async Task Scan()
        {
            CheckLocationEnabled();
            try
            {
                await deviceDiscoveryService.TryScanNearbyDevicesAsync();
            }
            catch (BluetoothDisabledException)
            {
                // With Bluetooth disabled, the scan ends in an alert instead of an exception.
                await appStates.DisplayAlert(Resources.Resources.BleDisabledTitle, Resources.Resources.BleDisabledWarning, Resources.Resources.Ok);
            }
        }

        /// <summary>
        /// By default, the service is asked to flag the no-device alert when the scan stops.
        /// </summary>
        internal async Task StopScan(bool displayNoDeviceFoundAlert = true)
        {
            try
            {
                await deviceDiscoveryService.StopScanAsync(displayNoDeviceFoundAlert);
            }
            catch (BluetoothDisabledException)
            {
                await appStates.DisplayAlert(Resources.Resources.BleDisabledTitle, Resources.Resources.BleDisabledWarning, Resources.Resources.Ok);
            }
        }

        public override void Dispose()
        {
            // Do not await
            deviceDiscoveryService.StopScanAsync(true);

            // The handler is detached before the view models are disposed, so later collection
            // changes cannot touch them.
            nearbyDevices.CollectionChanged -= OnNearbyDevicesCollectionChanged;
            DisposeViewModels(OpmDevices);
            base.Dispose();
        }
    }
}
