/*
 * Finds nearby devices by BLE scan, or by listing inactive simulator sessions when the simulator
 * setting is on, and collects them in an observable list. A scan starts only when none is running
 * and Bluetooth is on or the host is an emulator; the volatile flag is set at start and cleared by
 * EndScan, reached from the adapter's timeout event, the emulator's fixed delay or StopScanAsync.
 * Every discovered device passes through the factory and is paired with its stored last connection
 * time. Bluetooth state changes are republished on the message hub.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.Olx.Core;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Ralsanex.Olx.DeviceApi
{
    internal class DeviceDiscoveryService : IDeviceDiscoveryService
    {
        #region Types, consts, & vars.

        /// <summary>
        /// Used both as the adapter's scan timeout in milliseconds and as the emulator's delay, so
        /// both paths end after 20 seconds.
        /// </summary>
        private static readonly TimeSpan ScanTimeout = TimeSpan.FromSeconds(20);

        private readonly IIoc _ioc;
        private readonly IMessageHub _msgHub;
        private readonly IAdapter _adapter;
        private readonly IBluetoothLE _bluetoothLE;
        private readonly IOlxDeviceFactory _deviceFactory;
        private readonly IAppSettingsRepository _appSettingsRepo;
        private readonly IDevicesRepository _devicesRepo;
        private readonly IHostEnvironment _hostEnv;

        /// <summary>
        /// This service's own flag, separate from the adapter's IsScanning; it is written from
        /// async continuations and adapter callbacks.
        /// </summary>
        private volatile bool _scanning;

        #endregion
        #region Cons I/F

        public ObservableCollection<INearbyDevice> NearbyDevices { get; } = new ObservableCollection<INearbyDevice>();

        public DeviceDiscoveryService(IIoc ioc, IMessageHub msgHub, IAdapter adapter, IBluetoothLE bluetoothLE, 
            IOlxDeviceFactory deviceFactory, IAppSettingsRepository appSettingsRepo, IDevicesRepository devicesRepo, IHostEnvironment hostEnv)
        {
            _ioc = ioc;
            _msgHub = msgHub;
            _adapter = adapter;
            _bluetoothLE = bluetoothLE;
            _deviceFactory = deviceFactory;
            _appSettingsRepo = appSettingsRepo;
            _devicesRepo = devicesRepo;
            _hostEnv = hostEnv;

            _bluetoothLE.StateChanged += _bluetoothLE_StateChanged;
            _adapter.DeviceDiscovered += OnDeviceDiscovered;
            _adapter.ScanTimeoutElapsed += OnScanTimeoutElapsed;
        }

        /// <summary>
        /// Called by the adapter and directly for simulator devices; a null from the factory means
        /// the device is not taken into the list.
        /// </summary>
        private async void OnDeviceDiscovered(object sender, DeviceEventArgs e)
        {
            IOlxDevice olxDevice = _deviceFactory.CreateOlxDevice(e.Device);
            if (olxDevice == null)
                return;

            // A device with no stored record gives null here, so its nearby entry gets a null last
            // connection timestamp.
            DeviceInformation deviceInfo = await _devicesRepo.GetByUuidAsync(olxDevice.Uuid);

            INearbyDevice nearbyDevice = _deviceFactory.CreateNearbyDevice(olxDevice, e.Device, deviceInfo?.LastConnectionTimestamp);

            // Each handler awaits the repository on its own, so entries are added as lookups
            // complete, not strictly in discovery order.
            NearbyDevices.Add(nearbyDevice);
        }

        private void OnScanTimeoutElapsed(object sender, EventArgs e)
        {
            // The check skips a second scan-stopped message when the scan has already ended.
            if (_scanning)
                EndScan();
        }

        private void _bluetoothLE_StateChanged(object sender, BluetoothStateChangedArgs e)
        {
            _msgHub.Publish(new OlxBleStatusChanged 
            {
                BleStatus = e.NewState.ToBleStatus()
            });
        }

        /// <summary>
        /// Waits while the state is Unknown: each round subscribes to StateChanged, and the handler
        /// completes the task with the state read at event time, repeating until a known state is
        /// seen.
        /// </summary>
        private async Task<BluetoothState> GetBluetoothStateAsync()
        {
            var state = _bluetoothLE.State;
            while (state == BluetoothState.Unknown)
            {
                var tcs = new TaskCompletionSource<BluetoothState>();
                EventHandler<BluetoothStateChangedArgs> stateChanged = (o, e) => tcs.TrySetResult(_bluetoothLE.State);
                _bluetoothLE.StateChanged += stateChanged;
                try
                {
                    // Re-read after subscribing so a change between the first read and the
                    // subscription is not missed, which would leave the wait pending.
                    state = _bluetoothLE.State;
                    if (state == BluetoothState.Unknown)
                        state = await tcs.Task;
                }
                finally { _bluetoothLE.StateChanged -= stateChanged; }
            }

            return state;
        }

        #endregion
        #region Implementation

        public async Task TryScanNearbyDevicesAsync()
        {
            if (CanScan()) await StartScanAsync();
        }

        private bool CanScan()
        {
            // Short-circuit evaluation skips IsBleOn, and its blocking state wait, when a scan is
            // running or the host is an emulator.
            return !_scanning &&
                   !_adapter.IsScanning &&
                   (_hostEnv.IsRunningOnEmulator || IsBleOn);
        }

        private async Task StartScanAsync()
        {
            // Set before any await, so a call made meanwhile fails CanScan.
            _scanning = true;
            // Clearing first also turns off RSSI updates of the previous results.
            ClearNearbyDevices();
            _msgHub.Publish(new OlxScanStarted());
            if (IsSimulatorEnabled())
            {
                // Simulator devices are listed first, and the emulated or real scan runs
                // afterwards either way.
                await GetSimulatorDevicesAsync();
            }

            if (_hostEnv.IsRunningOnEmulator)
            {
                // No real scan runs on an emulator; the service waits out the timeout itself and
                // then ends the scan.
                await Task.Delay((int)ScanTimeout.TotalMilliseconds);
                EndScan();
            }
            else
            {
                _adapter.ScanTimeout = (int)ScanTimeout.TotalMilliseconds;
                try
                {
                    // No service UUID filter; devices are filtered by
                    // OlxDeviceFactory.FilterDevice, and false asks the adapter not to report
                    // duplicates. The scan ends through ScanTimeoutElapsed.
                    await _adapter.StartScanningForDevicesAsync(null, OlxDeviceFactory.FilterDevice, false, default(CancellationToken));
                }
                catch
                {
                    // Resetting the flag lets a later call pass CanScan; the exception still
                    // reaches the caller, and no scan-stopped message is published.
                    _scanning = false;
                    throw;
                }
            }
        }

        private async Task GetSimulatorDevicesAsync()
        {
            // Resolved from the container on each call.
            ISimSessionsClient sessionsClient = _ioc.Get<ISimSessionsClient>();

            try
            {
                // Each inactive session becomes a SimBleDevice sent through OnDeviceDiscovered,
                // the same path real devices take; if listing fails, the list stays as it is and
                // the scan continues.
                foreach (DeviceIdentity identity in await sessionsClient.GetInactiveSessionsAsync())
                {
                    OnDeviceDiscovered(this, new DeviceEventArgs { Device = CreateSimulatorBleDevice(identity, sessionsClient) });
                }
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception)
            {
            }
        }

        private void EndScan()
        {
            _msgHub.Publish(new OlxScanStopped());
            _scanning = false;
        }

        private IDevice CreateSimulatorBleDevice(DeviceIdentity identity, ISimSessionsClient sessionsClient)
        {
            return new SimBleDevice(_msgHub, _appSettingsRepo, sessionsClient, identity.Uuid, identity.Name);
        }

        private bool IsSimulatorEnabled()
        {
            return _appSettingsRepo.IsDeviceSimulatorEnabled;
        }

        public async Task StopScanAsync()
        {
            try
            {
                await _adapter.StopScanningForDevicesAsync();
            }
            catch (TaskCanceledException)
            {
            }
            finally
            {
                // Runs even if the stop is cancelled, so the scan flag is cleared.
                EndScan();
            }
        }

        public bool IsBleOn
        {
            // Blocks the caller until GetBluetoothStateAsync returns, which lasts as long as the
            // state stays Unknown.
            get { return AsyncHelper.RunSync(() => GetBluetoothStateAsync()) == BluetoothState.On; }
        }

        public TimeSpan OlxBleScanTimeout
        {
            get { return ScanTimeout; }
        }

        public BleStatus GetBleStatus() =>
            AsyncHelper.RunSync(() => GetBluetoothStateAsync()).ToBleStatus();

        public void ClearNearbyDevices()
        {
            // RSSI updates are switched off before the entries are removed, so removed devices
            // stop updating.
            foreach (INearbyDevice nearbyDevice in NearbyDevices)
            {
                nearbyDevice.EnableUpdateRssi(false);
            }

            NearbyDevices.Clear();
        }

        public void Dispose()
        {
            _adapter.DeviceDiscovered -= OnDeviceDiscovered;
            _adapter.ScanTimeoutElapsed -= OnScanTimeoutElapsed;
        }

        #endregion
    }

}
