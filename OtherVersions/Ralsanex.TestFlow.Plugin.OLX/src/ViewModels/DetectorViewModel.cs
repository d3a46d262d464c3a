/*
 * Keeps a device-picker screen in step with Bluetooth discovery, connection and session state. The
 * discovery service's nearby-device collection is mirrored into an ordered list of DeviceViewModel
 * items on the main thread. Message hub events update the refreshing, Bluetooth, location and
 * connection flags. Commands scan, toggle the simulator, start a connection or cancel one. Two
 * private flags coordinate those paths: isAnyOx1Connecting blocks overlapping connection attempts,
 * and isConnectionCancelled lets a cancel suppress the failure handling of the completion event.
 */
using Ralsanex.Olx.Core;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Commands;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Ralsanex.TestFlowMobile.SDK;
using Easy.MessageHub;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class DetectorViewModel : BaseViewModel, IAsyncInitialization
    {
        /// <summary>
        /// Suffix appended after the upper-cased text in OpticalExplorerHeader.
        /// </summary>
        const string OX1 = " (OX1)";

        readonly IDeviceService deviceService;
        readonly IDeviceDiscoveryService deviceDiscoveryService;
        readonly IDeviceConnectionService deviceConnectionService;
        readonly IAppSettingsRepository appSettingsRepository;
        /// <summary>
        /// The service-owned collection is kept here so that Dispose detaches the same
        /// CollectionChanged handler that the constructor attached.
        /// </summary>
        readonly ObservableCollection<INearbyDevice> nearbyDevices;
        readonly IOlxSessionManager sessionManager;
        readonly IMessageHub messageHub; 
        readonly IOffJobResultService resultService;
        readonly ApplicationStates appStates;
        readonly ILocationService locationService;

        /// <summary>
        /// Set by Cancel_Click so that OnDeviceConnectionCompleted skips its alert and rescan. It
        /// is cleared by whichever of those two runs next, and again in the finally block of
        /// Cancel_Click.
        /// </summary>
        bool isConnectionCancelled;
        /// <summary>
        /// Read by SetUpConnection to ignore a new selection while a connection is pending. It is
        /// set by SetUpConnection and the connection-started event. It is cleared on completion, on
        /// cancel and on every BLE status change, so selection cannot stay locked after Bluetooth
        /// drops.
        /// </summary>
        bool isAnyOx1Connecting;

        /// <summary>
        /// Changed only inside main-thread callbacks, either by mirroring nearbyDevices or by the
        /// clear that runs when Bluetooth turns off.
        /// </summary>
        public RangeObservableCollection<DeviceViewModel> OlxDevices { get => Get<RangeObservableCollection<DeviceViewModel>>();
            private set => Set(value); }
        public bool IsRefreshing { get => Get<bool>(); private set => Set(value); }
        public bool IsConnected { get => Get<bool>(); private set => Set(value); }
        public bool SimulatorEnabled { get => Get<bool>(); private set => Set(value); }
        public bool IsBluetoothStateOn { get => Get<bool>(); private set => Set(value); }
        public bool IsLocationDisabled { get => Get<bool>(); private set => Set(value); }
        public string StateText { get => Get<string>(); private set => Set(value); }
        public string LocationDisableInformationText { get => Get<string>(); private set => Set(value); }
        public string ItemCancel => Resources.Resources.Cancel;
        public string PageTitleForConnectPage => Resources.Resources.Connect;

        public string ConnectButtonText { get; } = Resources.Resources.Connect.ToUpper();
        public string OpticalExplorerText => Resources.Resources.OpticalExplorer;
        public string OpticalExplorerHeader => OpticalExplorerText.ToUpper() + OX1;
        public string LabelNotConnected => Resources.Resources.NotConnected;
        public bool IsNotConnectedViewVisible { get => Get<bool>(); private set => Set(value); }
        /// <summary>
        /// Set true in the constructor and after each scan that does not throw; nothing here sets
        /// it false.
        /// </summary>
        public bool IsScanExecutable { get; set; }

        public ICommand OnCancelClick { get; set; }
        public ICommand GoToConnectPage { get; set; }
        public IAsyncCommand ToggleSimulatorCommand { get; }
        public IAsyncCommand RefreshCommand { get; }
        public IAsyncCommand SelectDeviceCommand { get; }

        /// <summary>
        /// Receives the scan task that OnBleStatusChanged starts when Bluetooth comes back on. The
        /// event handler stores it instead of awaiting it.
        /// </summary>
        public Task Initialization { get; set; }

        public DetectorViewModel(
            IMessageHub messageHub,
            IOlxSessionManager sessionManager,
            IAppSettingsRepository appSettingsRepository,
            IOffJobResultService resultService,
            IDeviceDiscoveryService deviceDiscoveryService,
            IDeviceConnectionService deviceConnectionService,
            IDeviceService deviceService,
            ApplicationStates appStates,
            ILocationService locationService) : base(messageHub)
        {            
            this.messageHub = messageHub;
            this.sessionManager = sessionManager;
            this.deviceDiscoveryService = deviceDiscoveryService;
            this.deviceConnectionService = deviceConnectionService;
            this.deviceService = deviceService;
            this.appSettingsRepository = appSettingsRepository;
            this.resultService = resultService;
            this.appStates = appStates;
            this.locationService = locationService;

            isAnyOx1Connecting = false;

            OlxDevices = new RangeObservableCollection<DeviceViewModel>();
            // Initial values are read once here; later changes arrive through the hub
            // subscriptions below.
            SimulatorEnabled = appSettingsRepository.IsDeviceSimulatorEnabled;
            IsBluetoothStateOn = deviceDiscoveryService.IsBleOn;
            StateText = GetStatusText(deviceDiscoveryService.GetBleStatus());

            isConnectionCancelled = false;
            IsScanExecutable = true;
            IsConnected = false;
            OnCancelClick = new Command(Cancel_Click);
            GoToConnectPage = new Command(GoToConnectPage_Click);

            ToggleSimulatorCommand = new AsyncCommand(ToggleSimulator);
            RefreshCommand = new AsyncCommand(Scan);
            SelectDeviceCommand = new AsyncCommand<DeviceViewModel>(SetUpConnection);
            Subscribe<OlxScanStarted>(OnScanStarted);
            Subscribe<OlxScanStopped>(OnScanStopped);

            Subscribe<OlxBleStatusChanged>(OnBleStatusChanged);
            Subscribe<OlxDeviceConnectionStarted>(OnDeviceConnectionStarted);
            Subscribe<OlxDeviceConnectionCompleted>(OnDeviceConnectionCompleted);
            Subscribe<OlxDeviceSessionOpened>(OnDeviceSessionOpened);
            Subscribe<OlxDeviceSessionClosed>(OnDeviceSessionClosed);
            Subscribe<LocationEnableChanged>(OnLocationEnableChanged);

            // The view model attaches itself to a collection owned by the service. Dispose must
            // detach the handler, or the service keeps a reference to this instance.
            nearbyDevices = deviceDiscoveryService.NearbyDevices;
            nearbyDevices.CollectionChanged += OnNearbyDevicesCollectionChanged;
            IsNotConnectedViewVisible = false;
            LocationDisableInformationText = Resources.Resources.LocationDisabled;
        }

        public void CheckLocationEnabled()
        {
            // Pulls the current value on demand; on Android, later changes are pushed through
            // OnLocationEnableChanged.
            IsLocationDisabled = !locationService.IsLocationEnabled;
        }

        void Cancel_Click()
        {
            // The flag is raised before cancelling so the completion event from the aborted
            // attempt is treated as a cancel. Exceptions from cancelling are swallowed. The
            // finally block then always shows the not-connected view, pops the modal state and
            // resets both flags.
            try
            {
                isConnectionCancelled = true;
                deviceConnectionService.CancelCurrentConnection();
            }
            catch(Exception)
            {
                // Nothing to do
            }
            finally
            {
                IsNotConnectedViewVisible = true;
                appStates.PopModalState();
                isAnyOx1Connecting = false;
                isConnectionCancelled = false;
            }
        }

        void GoToConnectPage_Click()
        {
            // Clears any leftover cancel flag, records the detector view as the modal state, then
            // returns to the root page.
            isConnectionCancelled = false;
            appStates.PushModalState(ApplicationStates.ModalPage.DetectorView);
            appStates.PopToRootPage();
        }

        async void DeviceStateService_ForgetMeRequested(object sender, EventArgs e)
        {
            // The handler unsubscribes itself before disconnecting, so each subscription made in
            // OnDeviceSessionOpened triggers at most one disconnect.
            resultService.Session.DeviceStateService.ForgetMeRequested -= DeviceStateService_ForgetMeRequested;
            await deviceService.DisconnectAsync();
        }

        void OnBleStatusChanged(OlxBleStatusChanged bleStatusChanged)
        {
            // Every status change releases the connect guard. The handler goes further only when a
            // test flow is open and its title matches the OpticalExplorer text, compared
            // case-insensitively.
            IsBluetoothStateOn = deviceDiscoveryService.IsBleOn;
            StateText = GetStatusText(bleStatusChanged.BleStatus);
            isAnyOx1Connecting = false;

            if (appStates.TestFlowHandle == null)
            {
                return;
            }

            string currentTestFlow = appStates.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.TITLE);

            if (string.Compare(Resources.Resources.OpticalExplorer, currentTestFlow, true) != 0)
            {
                return;
            }

            if (IsBluetoothStateOn)
            {
                // Bluetooth is back on, so a fresh scan starts.
                Initialization = Scan();                
            }
            else
            {
                // Bluetooth went off: any running scan is stopped without awaiting, the connected
                // flags are cleared, the local report is closed, navigation is reset and the
                // device list is emptied.
                if (IsRefreshing)
                {
                    deviceDiscoveryService.StopScanAsync();
                }

                if (deviceService.IsDeviceConnected)
                {
                    IsConnected = false;
                    deviceService.IsDeviceConnected = false;
                }

                Factory.IocInstance.Get<IFileService>().CloseLocalReport();
                appStates.ResetNavigationStack(true);

                // The bound collection is changed on the main thread. The items are copied before
                // Clear so they can still be disposed after removal.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var previousViewModels = OlxDevices.ToList();
                    OlxDevices.Clear();
                    DisposeViewModels(previousViewModels);
                });
            }
        }

        string GetStatusText(BleStatus bleStatus)
        {
            // Only Unavailable and Off have their own texts; any other value shows the Unknown
            // text.
            switch (bleStatus)
            {
                case BleStatus.Unavailable:
                    return Resources.Resources.BleStatus_Unavailable;
                case BleStatus.Off:
                    return Resources.Resources.BleStatus_Off;
                default:
                    return Resources.Resources.BleStatus_Unknown;
            }
        }

        void OnNearbyDevicesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // All changes to OlxDevices go through the main thread. Within one event, a Reset is
            // applied first, then removals, then additions.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    var previousViewModels = OlxDevices.ToList();
                    OlxDevices.Clear();
                    DisposeViewModels(previousViewModels);
                }

                if (e.OldItems != null)
                {
                    // Each removed device is matched to its view model by Id equal to the device
                    // Uuid. First throws InvalidOperationException if no view model has that Uuid.
                    var viewModelsToRemove = e.OldItems.Cast<INearbyDevice>().Select(model => OlxDevices.First(viewModel => viewModel.Id.Equals(model.Uuid))).ToList();
                    OlxDevices.RemoveRange(viewModelsToRemove); // remove all for better performance
                    DisposeViewModels(viewModelsToRemove);
                }

                if (e.NewItems != null)
                {
                    // Each new device gets a fresh view model, placed by AddNewItemsInOrderedList.
                    AddNewItemsInOrderedList(OlxDevices, e.NewItems.Cast<INearbyDevice>().Select(CreateDeviceViewModel));
                }
            });
        }

        void AddNewItemsInOrderedList(RangeObservableCollection<DeviceViewModel> orderedList, IEnumerable<DeviceViewModel> newItems)
        {
            // Newest connection first. An item whose Id already exists replaces that entry in
            // place. An item with a timestamp goes before the first entry that has no timestamp or
            // an older one. An item without a timestamp is appended. Example with timestamps [10,
            // 5, null]: a new 7 skips 10, stops at 5 and gives [10, 7, 5, null]. A new 5 skips
            // both 10 and the equal 5 and lands before null.
            foreach (var device in newItems)
            {
                var existingIndex = orderedList.ToList().FindIndex(existing => existing.Id == device.Id);
                if (existingIndex >= 0)
                {
                    orderedList[existingIndex] = device;
                    continue;
                }

                var added = false;

                for (int i = 0; i <orderedList.Count; i++)
                {
                    var item = orderedList[i];

                    if (item.Id == device.Id)
                    {
                        orderedList[i] = device;
                        added = true;
                        break;
                    }
                    else if (device.LastConnectionTimestamp != null)
                    {
                        // The lifted > operator on nullables; the null case of item is handled by
                        // the first operand.
                        if (item.LastConnectionTimestamp != null && !(device.LastConnectionTimestamp > item.LastConnectionTimestamp)) // compare Nullable valueTypes
                        {
                            continue;
                        }

                        orderedList.Insert(i, device);
                        added = true;
                        break;
                    }
                }

                if (added == false)
                {
                    orderedList.Add(device);
                }
            }
        }

        async Task ToggleSimulator(object parameter)
        {
            // A null parameter flips the setting. Any other value is cast to bool, and a value of
            // another type makes the cast throw InvalidCastException.
            if (parameter == null)
            {
                appSettingsRepository.IsDeviceSimulatorEnabled = !appSettingsRepository.IsDeviceSimulatorEnabled;
            }
            else
            {
                appSettingsRepository.IsDeviceSimulatorEnabled = (bool)parameter;
            }

            // The property mirrors the stored setting rather than the parameter.
            SimulatorEnabled = appSettingsRepository.IsDeviceSimulatorEnabled;
            await appStates.DisplayAlert("Simulator", $"Simulator enabled: {SimulatorEnabled}", "OK");
        }

        void OnScanStarted(OlxScanStarted e)
        {
            IsRefreshing = true;
        }

        void OnScanStopped(OlxScanStopped e)
        {
            IsRefreshing = false;
        }

        void OnDeviceConnectionStarted(OlxDeviceConnectionStarted e)
        {
            isAnyOx1Connecting = true;
        }

        async void OnDeviceConnectionCompleted(OlxDeviceConnectionCompleted e)
        {
            isAnyOx1Connecting = false;

            // A cancelled attempt only consumes the flag: there is no alert and no rescan.
            if (isConnectionCancelled)
            {
                isConnectionCancelled = false;
                return;
            }

            if (!e.Connected)
            {
                // The alert is posted to the main thread and not awaited, so the rescan starts
                // without waiting for the user to dismiss it.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await appStates.DisplayAlert(Resources.Resources.Connection, Resources.Resources.UnableToConnect, Resources.Resources.CommandOK);
                });
                
                try
                {
                    await deviceDiscoveryService.TryScanNearbyDevicesAsync();
                }
                catch (BluetoothDisabledException)
                {
                    // Bluetooth off is handled by OnBleStatusChanged.
                }
                // The connected flags are cleared after the rescan attempt, whether or not it
                // threw BluetoothDisabledException.
                IsConnected = false;
                deviceService.IsDeviceConnected = false;
            }
            else
            {
                IsConnected = true;
                deviceService.IsDeviceConnected = true;
            }
        }

        void OnDeviceSessionOpened(OlxDeviceSessionOpened e)
        {
            // The returned task is not awaited, so any disconnect or modal pop runs on without
            // this handler waiting for it.
            ClearNearbyDevices();

            // Auto-disconnect
            if(resultService.Session != null)
            { 
                // resultService.Session is null-checked before subscribing, so the ForgetMe
                // disconnect is hooked up only when a result session exists.
                resultService.Session.DeviceStateService.ForgetMeRequested += DeviceStateService_ForgetMeRequested;
            }
        }

        void OnDeviceSessionClosed(OlxDeviceSessionClosed e)
        {
            IsConnected = false;
        }

        void OnLocationEnableChanged(LocationEnableChanged locationEnableChanged)
        {
            // Location changes from the hub are applied only on Android.
            if(Device.RuntimePlatform == Device.Android)
            {
                IsLocationDisabled = !locationEnableChanged.IsEnabled;
            }
        }

        async Task ClearNearbyDevices()
        {
            // With Bluetooth off the device is disconnected; with it on, the modal page is popped.
            // Both paths then clear the discovery list, which reaches OlxDevices through the
            // CollectionChanged handler.
            if (!IsBluetoothStateOn)
            {
                await deviceService.DisconnectAsync();
            }
            else
            {
                appStates.PopModalState();
            }

            deviceDiscoveryService.ClearNearbyDevices();
        }

        async Task SetUpConnection(DeviceViewModel device)
        {
            // A selection made while another attempt is pending is silently dropped.
            if (isAnyOx1Connecting)
            {
                return;
            }

            // Scanning stops before the guard is raised and the connection starts.
            await deviceDiscoveryService.StopScanAsync();
            isAnyOx1Connecting = true;
            await device.Connect();
        }


        /// <summary>
        /// Called for view models once they have left OlxDevices, and for the whole list on
        /// Dispose.
        /// </summary>
        public void DisposeViewModels(IEnumerable<BaseViewModel> viewModels)
        {
            foreach (var viewModel in viewModels)
            {
                viewModel.Dispose();
            }
        }

        public DeviceViewModel CreateDeviceViewModel(INearbyDevice device)
        {
            return new DeviceViewModel(sessionManager, messageHub, deviceConnectionService, device);
        }

        public async Task Scan()
        {
            try
            {
                // Only BluetoothDisabledException is turned into an alert; other exceptions reach
                // the caller.
                await deviceDiscoveryService.TryScanNearbyDevicesAsync();
                IsScanExecutable = true;

            }
            catch (BluetoothDisabledException)
            {
                await appStates.DisplayAlert(Resources.Resources.BluetoothDisabled, Resources.Resources.MessageEnableBluetoothBeforeScan, Resources.Resources.CommandOK);
            }
        }

        public async Task StopScan()
        {
            try
            {
                await deviceDiscoveryService.StopScanAsync();
            }
            catch (BluetoothDisabledException)
            {
                await appStates.DisplayAlert(Resources.Resources.BluetoothDisabled, Resources.Resources.MessageEnableBluetoothBeforeScan, Resources.Resources.CommandOK);
            }
        }

        public override void Dispose()
        {
            // The scan stop is not awaited. The collection handler is detached before the item
            // view models are disposed, so no queued update adds new items to the list being
            // disposed.
            deviceDiscoveryService.StopScanAsync();
            nearbyDevices.CollectionChanged -= OnNearbyDevicesCollectionChanged;
            DisposeViewModels(OlxDevices);
            base.Dispose();
        }
    }
}
