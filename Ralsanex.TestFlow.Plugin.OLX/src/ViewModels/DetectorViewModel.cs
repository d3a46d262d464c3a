/*
 * Drives the device-connection screen by mirroring the discovery service's nearby-device
 * collection into an ordered list of per-device view models, and by reacting to scan, Bluetooth,
 * location, connection and session events received through the message hub. Scanning and selection
 * come in through the commands, and SelectDeviceCommand stops the scan before asking the chosen
 * device view model to connect. IsConnecting is the gate shared by these paths: it starts true, is
 * cleared when a connection starts, and is set true again when Bluetooth goes off, the device list
 * is reset, or a newly opened session clears the list while Bluetooth is on. Connection results
 * update both IsConnected and the device service's own connected flag, and Dispose detaches from
 * the nearby-device collection and disposes the device view models still listed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Easy.MessageHub;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Commands;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using BaseViewModel = Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base.BaseViewModel;
using Ralsanex.Mvvm;
using Xamarin.Forms;
using Ralsanex.Olx.Core;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    /// <summary>
    /// Implements IAsyncInitialization through the Initialization property, which this class sets
    /// only to the scan task started when Bluetooth reports on.
    /// </summary>
    public class DetectorViewModel : BaseViewModel, IAsyncInitialization
    {
        /// <summary>
        /// Suffix appended after the upper-cased product name in OpticalXplorerHeader.
        /// </summary>
        private const string OX1 = " (OX1)";
        #region Services
        private readonly IDeviceService deviceService;
        private readonly IDeviceDiscoveryService deviceDiscoveryService;
        private readonly IDeviceConnectionService deviceConnectionService;
        private readonly IAppSettingsRepository appSettingsRepository;
        /// <summary>
        /// Same collection instance as the discovery service's NearbyDevices, kept so Dispose
        /// detaches the handler from exactly the collection it was attached to.
        /// </summary>
        private readonly ObservableCollection<INearbyDevice> nearbyDevices;
        private readonly IOlxSessionManager sessionManager;
        private readonly IMessageHub messageHub;
        private readonly IOffJobResultService resultService;
        private readonly ApplicationStates appStates;
        private readonly ILocationService locationService;
        #endregion

        #region Private fields
        /// <summary>
        /// Set only around the cancel call in Cancel_Click; while it is true,
        /// OnDeviceConnectionCompleted clears it and skips its alert, rescan and flag updates.
        /// </summary>
        private bool isConnectionCancelled;
        #endregion

        #region Properties
        /// <summary>
        /// Device view models shown in the list; new entries are placed so that timestamped devices
        /// come first, newest last connection first, followed by devices without a timestamp. After
        /// construction it is changed only inside main-thread callbacks.
        /// </summary>
        public RangeObservableCollection<DeviceViewModel> OlxDevices
        {
            get => Get<RangeObservableCollection<DeviceViewModel>>();
            private set => Set(value);
        }
        public bool IsRefreshing
        {
            get => Get<bool>();
            private set => Set(value);
        }
        /// <summary>
        /// True means a device may be selected: SetUpConnection connects only while it is true, and
        /// OnDeviceConnectionStarted clears it.
        /// </summary>
        public bool IsConnecting
        {
            get => Get<bool>();
            private set => Set(value);
        }

        /// <summary>
        /// Follows the last connection result and is cleared again when a session closes.
        /// </summary>
        public bool IsConnected
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public bool SimulatorEnabled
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

        /// <summary>
        /// Read once at construction and upper-cased with the current culture, so it keeps that
        /// value for the life of the view model.
        /// </summary>
        public string ConnectButtonText { get; } = Resources.Resources.Connect.ToUpper();

        public string ItemCancel
        {
            get
            {
                return Resources.Resources.Cancel;
            }
        }

        public string PageTitleForConnectPage
        {
            get
            {
                return Resources.Resources.Connect;
            }
        }
        public string OpticalXplorerText
        {
            get
            {
                return Resources.Resources.OpticalExplorer;
            }
        }

        public string OpticalXplorerHeader
        {
            get
            {
                return $"{OpticalXplorerText.ToUpper()}{OX1}";
            }
        }

        public string LabelNotConnected
        {
            get
            {
                return Resources.Resources.NotConnected;
            }
        }

        public string LocationDisableInformationText
        {
            get => Get<string>();
            private set => Set(value);
        }

        public bool IsNotConnectedViewVisible
        {
            get => Get<bool>();
            private set => Set(value);
        }

        /// <summary>
        /// Set true at construction and after each scan that returns normally; a scan that throws
        /// leaves it unchanged.
        /// </summary>
        public bool IsScanExecutable { get; set; }

        public ICommand OnCancelClick { get; set; }
        public ICommand GoToConnectPage { get; set; }
        #endregion

        #region Commands
        public IAsyncCommand ToggleSimulatorCommand { get; }
        public IAsyncCommand RefreshCommand { get; }
        public IAsyncCommand SelectDeviceCommand { get; }
        #endregion

        #region Constructor
        /// <summary>
        /// Seeds the simulator, Bluetooth and status state from the injected services before
        /// subscribing, so the first binding sees current values; the nearby-devices handler
        /// attached here is detached in Dispose.
        /// </summary>
        public DetectorViewModel(
            IMessageHub messageHub,
            IOlxSessionManager sessionManager,
            IAppSettingsRepository appSettingsRepository,
            IOffJobResultService resultService,
            IDeviceDiscoveryService deviceDiscoveryService,
            IDeviceConnectionService deviceConnectionService,
            IDeviceService deviceService,
            ApplicationStates appStates,
            ILocationService locationService)
            : base(messageHub)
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
            OlxDevices = new RangeObservableCollection<DeviceViewModel>();
            SimulatorEnabled = appSettingsRepository.IsDeviceSimulatorEnabled;
            IsBluetoothStateOn = deviceDiscoveryService.IsBleOn;
            StateText = GetStatusText(deviceDiscoveryService.GetBleStatus());
            isConnectionCancelled = false;

            IsScanExecutable = true;
            // Starts true so the first device selection is accepted.
            IsConnecting = true;
            IsConnected = false;
            this.OnCancelClick = new Command(this.Cancel_Click);
            this.GoToConnectPage = new Command(this.GoToConnectPage_Click);
            this.ToggleSimulatorCommand = new AsyncCommand(ToggleSimulator);
            this.RefreshCommand = new AsyncCommand(Scan);
            this.SelectDeviceCommand = new AsyncCommand<DeviceViewModel>(SetUpConnection);

            // Subscribe to events
            this.Subscribe<OlxScanStarted>(this.OnScanStarted);
            this.Subscribe<OlxScanStopped>(this.OnScanStopped);
            this.Subscribe<OlxBleStatusChanged>(this.OnBleStatusChanged);
            this.Subscribe<OlxDeviceConnectionStarted>(this.OnDeviceConnectionStarted);
            this.Subscribe<OlxDeviceConnectionCompleted>(this.OnDeviceConnectionCompleted);
            this.Subscribe<OlxDeviceSessionOpened>(this.OnDeviceSessionOpened);
            this.Subscribe<OlxDeviceSessionClosed>(this.OnDeviceSessionClosed);
            this.Subscribe<LocationEnableChanged>(this.OnLocationEnableChanged);
            this.nearbyDevices = deviceDiscoveryService.NearbyDevices;
            this.nearbyDevices.CollectionChanged += this.OnNearbyDevicesCollectionChanged;
            IsNotConnectedViewVisible = false;
            LocationDisableInformationText = Resources.Resources.LocationDisabled;
        }
        #endregion

        /// <summary>
        /// Reads the location service directly, whereas OnLocationEnableChanged only updates the
        /// flag on Android.
        /// </summary>
        public void CheckLocationEnabled()
        {
            IsLocationDisabled = !locationService.IsLocationEnabled;
        }

        #region Private methods
        /// <summary>
        /// Cancels an in-progress connection and returns to the not-connected view; any exception
        /// from the cancel call is swallowed, and the finally block still shows the not-connected
        /// view, pops the modal state and resets the cancel flag.
        /// </summary>
        private void Cancel_Click()
        {
            try
            {        
                // Raised before cancelling so a completion event handled during
                // CancelCurrentConnection is treated as user-cancelled.
                this.isConnectionCancelled = true;   
                deviceConnectionService.CancelCurrentConnection();
            }
            catch (Exception)
            {
                //ignored connection already canceled by user.
            }
            finally
            {
                IsNotConnectedViewVisible = true;
                this.appStates.PopModalState();
                // Once the cancel call has returned, later completion events are processed
                // normally.
                this.isConnectionCancelled = false;
            }
        }

        /// <summary>
        /// Records DetectorView as the modal state and then unwinds navigation to the root page.
        /// </summary>
        private void GoToConnectPage_Click()
        {
            this.isConnectionCancelled = false;
            this.appStates.PushModalState(ApplicationStates.ModalPage.DetectorView);
            this.appStates.PopToRootPage();
        }
        /// <summary>
        /// Runs when the session's device-state service requests to be forgotten; it unsubscribes
        /// first so each subscription triggers at most one disconnect, then disconnects the device.
        /// </summary>
        private async void DeviceStateService_ForgetMeRequested(object sender, EventArgs e)
        {
            this.resultService.Session.DeviceStateService.ForgetMeRequested
                -= this.DeviceStateService_ForgetMeRequested;

            await this.deviceService.DisconnectAsync();
        }

        /// <summary>
        /// When the discovery service reports Bluetooth off, it stops a running scan, marks the
        /// device disconnected, resets the navigation stack and empties the device list; when it
        /// reports Bluetooth on, it starts a new scan.
        /// </summary>
        private void OnBleStatusChanged(OlxBleStatusChanged bleStatusChanged)
        {
            // The on/off flag comes from the discovery service, while the status text comes from
            // the event's own status.
            IsBluetoothStateOn = deviceDiscoveryService.IsBleOn;
            StateText = GetStatusText(bleStatusChanged.BleStatus);

            if (!IsBluetoothStateOn)
            {
                if (IsRefreshing)
                {
                    deviceDiscoveryService.StopScanAsync();
                }

                if (deviceService.IsDeviceConnected)
                {
                    deviceService.IsDeviceConnected = false;
                }
                this.appStates.ResetNavigationStack(true);

                // The list is bound to the UI, so it is snapshotted, cleared and disposed on the
                // main thread; the snapshot lets the old view models be disposed after they leave
                // the list.
                Device.BeginInvokeOnMainThread(
                    () =>
                    {
                        var oldViewModels = OlxDevices.ToList();
                        this.OlxDevices.Clear();
                        this.DisposeViewModels(oldViewModels);
                    });

                // Reopens device selection so a device can be chosen once Bluetooth is back.
                IsConnecting = true;
            }
            else
            {
                // Stored in Initialization so callers of IAsyncInitialization can await the
                // rescan.
                Initialization = Scan();
            }
            
        }

        /// <summary>
        /// Only Unavailable and Off have dedicated texts; every other status maps to the unknown
        /// text.
        /// </summary>
        private string GetStatusText(BleStatus bleStatus)
        {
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

        /// <summary>
        /// Applies discovery-service changes to OlxDevices on the main thread in a fixed order: a
        /// Reset clears and disposes everything, removed devices are matched to view models whose
        /// Id equals the device Uuid and disposed, and added devices are wrapped by
        /// CreateDeviceViewModel and placed by AddNewItemsInOrderedList.
        /// </summary>
        private void OnNearbyDevicesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(
                () =>
                    {
                        if (e.Action == NotifyCollectionChangedAction.Reset)
                        {
                            var oldViewModels = OlxDevices.ToList();
                            this.OlxDevices.Clear();
                            IsConnecting = true;
                            this.DisposeViewModels(oldViewModels);
                        }

                        if (e.OldItems != null)
                        {
                            // First requires a listed view model for each removed device; if none
                            // matches its Uuid, First throws InvalidOperationException inside the
                            // main-thread callback.
                            var viewModels = e.OldItems.Cast<INearbyDevice>()
                                .Select(model => OlxDevices
                                    .First(viewModel => viewModel.Id.Equals(model.Uuid))).ToList();

                            this.OlxDevices.RemoveRange(viewModels);
                            this.DisposeViewModels(viewModels);
                        }

                        if (e.NewItems != null)
                        {
                            // The Select is lazy, so each view model is created only as
                            // AddNewItemsInOrderedList enumerates it.
                            AddNewItemsInOrderedList(
                                OlxDevices,
                                e.NewItems
                                    .Cast<INearbyDevice>()
                                    .Select(this.CreateDeviceViewModel));
                        }
                    });
        }

        /// <summary>
        /// Adds each new view model, replacing any entry with the same Id in place; otherwise it
        /// goes before the first entry that has no timestamp or an older one, and an item without a
        /// timestamp is appended. For example, with [A at 10, B at 5, C with none], D at 7 fails
        /// against A (7 &gt; 10 is false), beats B (7 &gt; 5), and lands at index 1, giving [A, D,
        /// B, C]; E with none is appended after C.
        /// </summary>
        private void AddNewItemsInOrderedList(RangeObservableCollection<DeviceViewModel> orderedList, IEnumerable<DeviceViewModel> newItems)
        {
            foreach (var newItem in newItems)
            {
                // A replaced entry keeps its old position even if the new timestamp differs.
                var existingIndex = orderedList.ToList().FindIndex(existing => existing.Id == newItem.Id);
                if (existingIndex >= 0)
                {
                    orderedList[existingIndex] = newItem;
                    continue;
                }
                bool added = false;
                for (int i = 0; i < orderedList.Count; i++)
                {
                    var item = orderedList[i];
                    if (item.Id == newItem.Id)
                    {
                        // update existing
                        orderedList[i] = newItem;
                        added = true;
                        break;
                    }
                    // A new item without a timestamp never triggers an early insert, so the loop
                    // runs out and the item is appended.
                    if (newItem.LastConnectionTimestamp == null)
                        continue;
                    // Entries without a timestamp sort after all timestamped ones, so the first
                    // such entry is also an insertion point.
                    if (item.LastConnectionTimestamp == null || newItem.LastConnectionTimestamp > item.LastConnectionTimestamp)
                    {
                        orderedList.Insert(i, newItem);
                        added = true;
                        break;
                    }
                }
                if (!added)
                {
                    orderedList.Add(newItem);
                }
            }
        }

        /// <summary>
        /// A null parameter flips the stored setting; otherwise the parameter is cast to bool, so a
        /// non-bool argument throws InvalidCastException. The property is then reread from the
        /// repository and shown in an alert.
        /// </summary>
        private async Task ToggleSimulator(object parameter)
        {
            if (parameter == null)
            {
                appSettingsRepository.IsDeviceSimulatorEnabled =
                !appSettingsRepository.IsDeviceSimulatorEnabled;
            }
            else
            {
                appSettingsRepository.IsDeviceSimulatorEnabled = (bool) parameter;
            }
            SimulatorEnabled = appSettingsRepository.IsDeviceSimulatorEnabled;
            await this.appStates.DisplayAlert("Simulator", $"Simulator enabled: {SimulatorEnabled}", "OK");
        }

        /// <summary>
        /// Mirrors the discovery service's scan events into IsRefreshing, which OnBleStatusChanged
        /// uses to decide whether a scan must be stopped.
        /// </summary>
        private void OnScanStarted(OlxScanStarted e)
        {
            IsRefreshing = true;
        }

        private void OnScanStopped(OlxScanStopped e)
        {
            IsRefreshing = false;
        }

        /// <summary>
        /// Closes the selection gate, so SetUpConnection ignores further selections until
        /// IsConnecting is set true again.
        /// </summary>
        private void OnDeviceConnectionStarted(OlxDeviceConnectionStarted e)
        {
            IsConnecting = false;
        }

        /// <summary>
        /// A completion that arrives during a user cancel is skipped and the flag is cleared. On
        /// failure the alert is posted to the main thread without being awaited, a new scan is
        /// started, and both connected flags are cleared; on success both flags are set.
        /// </summary>
        private async void OnDeviceConnectionCompleted(OlxDeviceConnectionCompleted e)
        {
            if (isConnectionCancelled)
            {
                this.isConnectionCancelled = false;
                return;
            }
            if (!e.Connected)
            {
                Device.BeginInvokeOnMainThread(
                    async ()
                        => await this.appStates.
                            DisplayAlert(
                                Resources.Resources.Connection,
                                Resources.Resources.UnableToConnect,
                                Resources.Resources.CommandOK));

                try
                {
                    await this.deviceDiscoveryService.TryScanNearbyDevicesAsync();
                }
                catch (BluetoothDisabledException)
                {
                    // Bluetooth off is handled by OnBleStatusChanged.
                }
                IsConnected = false;
                this.deviceService.IsDeviceConnected = false;
            }
            else
            {
                IsConnected = true;
                this.deviceService.IsDeviceConnected = true;
            }
        }

        /// <summary>
        /// Empties the nearby list when a session opens, and hooks the forget-me request of the
        /// current session so the device can be disconnected later.
        /// </summary>
        private void OnDeviceSessionOpened(OlxDeviceSessionOpened e)
        {
            this.ClearNearbyDevices();
            if (this.resultService.Session != null)
            {
                this.resultService.Session.DeviceStateService.ForgetMeRequested += this.DeviceStateService_ForgetMeRequested;
            }
        }

        private void OnDeviceSessionClosed(OlxDeviceSessionClosed e)
        {
            IsConnected = false;
        }

        /// <summary>
        /// Only Android updates IsLocationDisabled from this event; other platforms keep the value
        /// set by CheckLocationEnabled.
        /// </summary>
        private void OnLocationEnableChanged(LocationEnableChanged locationEnableChanged)
        {
            if(Device.RuntimePlatform == Device.Android)
            {
                IsLocationDisabled = !locationEnableChanged.IsEnabled;
            }
        }

        /// <summary>
        /// With Bluetooth off, it disconnects the device; with Bluetooth on, it reopens device
        /// selection and pops the modal state. In both cases the discovery service's nearby list is
        /// cleared afterwards.
        /// </summary>
        private async Task ClearNearbyDevices()
        {
            if(!IsBluetoothStateOn)
            {
                await this.deviceService.DisconnectAsync();
            }
            else
            {
                IsConnecting = true;
                this.appStates.PopModalState();
            }
            this.deviceDiscoveryService.ClearNearbyDevices();
        }
        /// <summary>
        /// Ignores the selection unless the gate is open; the scan is stopped and awaited before
        /// the device view model's Connect runs.
        /// </summary>
        private async Task SetUpConnection(DeviceViewModel device)
        {
            if (this.IsConnecting)
            {
                await deviceDiscoveryService.StopScanAsync();
                await device.Connect();
            }
        }

        /// <summary>
        /// Called after view models leave OlxDevices, and by Dispose for those still listed.
        /// </summary>
        private void DisposeViewModels(IEnumerable<BaseViewModel> viewModels)
        {
            foreach (var viewModel in viewModels)
            {
                viewModel.Dispose();
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Passes the shared session manager, hub and connection service, so every device view
        /// model works through the same instances as this one.
        /// </summary>
        public DeviceViewModel CreateDeviceViewModel(INearbyDevice device) => new DeviceViewModel(sessionManager, messageHub , deviceConnectionService, device);

        /// <summary>
        /// Start Bluetooth Device scan and notify the caller via device events the result.
        /// </summary>
        /// <returns>Task representing the scan process</returns>
        public async Task Scan()
        {
            // BluetoothDisabledException becomes an alert; any other exception propagates to the
            // awaiting caller, such as RefreshCommand or Initialization.
            try
            {
                await deviceDiscoveryService.TryScanNearbyDevicesAsync();
                IsScanExecutable = true;
            }
            catch (BluetoothDisabledException)
            {
                await this.appStates.
                            DisplayAlert(
                                Resources.Resources.BluetoothDisabled,
                                Resources.Resources.MessageEnableBluetoothBeforeScan,
                                Resources.Resources.CommandOK);
            }
        }

        /// <summary>
        /// Stop Bluetooth Device scan and notify the caller via device events the result.
        /// </summary>
        /// <returns>Task representing the stop process</returns>
        public async Task StopScan()
        {
            // Handles BluetoothDisabledException the same way as Scan, reusing the
            // enable-Bluetooth-before-scan message.
            try
            {
                await this.deviceDiscoveryService.StopScanAsync();
            }
            catch (BluetoothDisabledException)
            {
                await this.appStates.
                            DisplayAlert(
                                Resources.Resources.BluetoothDisabled,
                                Resources.Resources.MessageEnableBluetoothBeforeScan,
                                Resources.Resources.CommandOK);
            }
        }

        /// <summary>
        /// Stops scanning, detaches from the discovery service's collection so it no longer updates
        /// this view model, disposes the listed device view models and then the base.
        /// </summary>
        public override void Dispose()
        {
            deviceDiscoveryService.StopScanAsync();
            this.nearbyDevices.CollectionChanged -= this.OnNearbyDevicesCollectionChanged;
            this.DisposeViewModels(OlxDevices);
            base.Dispose();
        }

        /// <summary>
        /// Within this class it is set only by OnBleStatusChanged, so it stays null until Bluetooth
        /// first reports on.
        /// </summary>
        public Task Initialization { get; set; }
        #endregion
    }
}
