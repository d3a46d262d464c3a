/*
 * Scans for nearby OPM devices, exposes them as an observable collection and reports Bluetooth
 * state changes on the message hub. A scan clears the list, publishes a started event and runs the
 * adapter scan with a 20-second timeout and the OPM name filter; each discovered device becomes an
 * OPM device, is looked up in the devices repository for its last connection time and is added as
 * a nearby device. The scanning flag blocks overlapping scans and is cleared by EndScan, reached
 * from the adapter's timeout event or StopScanAsync, which also publishes the stopped event.
 * Reading the Bluetooth state blocks until it is no longer Unknown.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.Opm.Core;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Ralsanex.Opm.BleDeviceApi
{
    internal class DeviceDiscoveryService : IDeviceDiscoveryService, IDisposable
    {
        private static readonly TimeSpan ScanTimeout = TimeSpan.FromSeconds(20);

        private readonly IMessageHub msgHub;
        private readonly IAdapter adapter;
        private readonly IBluetoothLE bluetoothLe;
        private readonly IOpmDeviceFactory deviceFactory;
        private readonly IDevicesRepository devicesRepo;

        public ObservableCollection<INearbyDevice> NearbyDevices { get; } =
            new ObservableCollection<INearbyDevice>();

        public DeviceDiscoveryService(
            IMessageHub msgHub,
            IAdapter adapter,
            IBluetoothLE bluetoothLe,
            IOpmDeviceFactory deviceFactory,
            IDevicesRepository devicesRepo)
        {
            this.msgHub = msgHub;
            this.adapter = adapter;
            this.bluetoothLe = bluetoothLe;
            this.deviceFactory = deviceFactory;
            this.devicesRepo = devicesRepo;

            this.bluetoothLe.StateChanged += OnBluetoothLe_StateChanged;
            this.adapter.DeviceDiscovered += OnDeviceDiscovered;
            this.adapter.ScanTimeoutElapsed += OnScanTimeoutElapsed;
        }

        private async void OnDeviceDiscovered(object sender, DeviceEventArgs e)
        {
            // The factory returns null for devices whose name does not mark them as OPM devices;
            // those are ignored.
            var opmDevice = deviceFactory.CreateOpmDevice(e.Device);

            if (opmDevice == null)
            {
                return;
            }

            // The repository waits for its initial file load before answering; a null result means
            // the device has no saved record, so the nearby entry gets no last connection time.
            var deviceInfo = await devicesRepo.GetByUuidAsync(opmDevice.Uuid);

            var nearbyDevice = deviceFactory.CreateNearbyDevice(
                opmDevice,
                e.Device,
                deviceInfo?.LastConnectionTimestamp);

            NearbyDevices.Add(nearbyDevice);
        }

        private void OnScanTimeoutElapsed(object sender, EventArgs e)
        {
            // The flag check keeps a timeout that fires after StopScanAsync from publishing a
            // second stopped event.
            if (scanning)
                EndScan();
        }

        /// <summary>
        /// Raised by StartScanAsync and cleared by EndScan or a failed scan start; volatile because
        /// adapter event callbacks read it as well as the scan methods.
        /// </summary>
        private volatile bool scanning;

        private void OnBluetoothLe_StateChanged(object sender, Plugin.BLE.Abstractions.EventArgs.BluetoothStateChangedArgs e)
        {
            // Each platform state change is forwarded as an OpmBleStatusChanged carrying the
            // mapped BleStatus.
            msgHub.Publish(new OpmBleStatusChanged
            {
                BleStatus = e.NewState.ToBleStatus()
            });
        }

        /// <summary>
        /// While the state is Unknown, waits for a StateChanged event and loops if the new state is
        /// still Unknown. The state is read again after subscribing so a change between the first
        /// read and the subscription is not missed, and the handler is removed after each wait.
        /// </summary>
        private async Task<BluetoothState> GetBluetoothStateAsync()
        {
            var state = bluetoothLe.State;
            while (state == BluetoothState.Unknown)
            {
                var tcs = new TaskCompletionSource<BluetoothState>();
                void Handler(object o, Plugin.BLE.Abstractions.EventArgs.BluetoothStateChangedArgs e) =>
                    tcs.TrySetResult(bluetoothLe.State);

                bluetoothLe.StateChanged += Handler;
                try
                {
                    state = bluetoothLe.State;
                    if (state == BluetoothState.Unknown)
                    {
                        state = await tcs.Task;
                    }
                }
                finally
                {
                    bluetoothLe.StateChanged -= Handler;
                }
            }

            return state;
        }

        public async Task TryScanNearbyDevicesAsync()
        {
            if (CanScan())
                await StartScanAsync();
        }

        /// <summary>
        /// A scan may start only if neither this service nor the adapter is scanning and Bluetooth
        /// is on; IsBleOn may block until the state is known.
        /// </summary>
        private bool CanScan() => !scanning && !adapter.IsScanning && IsBleOn;

        private async Task StartScanAsync()
        {
            // Raised before any await so a caller that checks CanScan afterwards sees a scan in
            // progress.
            scanning = true;

            ClearNearbyDevices();
            msgHub.Publish(new OpmScanStarted());

            // The adapter takes its timeout in milliseconds, so 20 seconds becomes 20000.
            adapter.ScanTimeout = (int)ScanTimeout.TotalMilliseconds;
            try
            {
                await adapter.StartScanningForDevicesAsync(
                    deviceFilter: OpmDeviceFactory.FilterDevice,
                    allowDuplicatesKey: false);
            }
            catch
            {
                // If the scan fails to start, the flag is reset so a later scan can run and the
                // exception reaches the caller; no stopped event is published then.
                scanning = false;
                throw;
            }
        }

        private void EndScan(bool displayNoDeviceFoundAlert = true)
        {
            // The alert flag lets listeners decide whether to show a no-device-found message.
            msgHub.Publish(new OpmScanStopped { DisplayNoDeviceFoundAlert = displayNoDeviceFoundAlert });

            scanning = false;
        }

        /// <summary>
        /// A cancelled stop counts as stopped; other adapter exceptions still propagate, but only
        /// after EndScan has run in finally.
        /// </summary>
        public async Task StopScanAsync(bool displayNoDeviceFoundAlert = true)
        {
            try
            {
                await adapter.StopScanningForDevicesAsync();
            }
            catch (TaskCanceledException)
            {
                // OK
            }
            finally
            {
                // Runs even if stopping is canceled, so scanning is cleared.
                EndScan(displayNoDeviceFoundAlert);
            }
        }

        /// <summary>
        /// Blocks the calling thread through AsyncHelper.RunSync until the Bluetooth state is
        /// known.
        /// </summary>
        public bool IsBleOn => Core.AsyncHelper.RunSync(GetBluetoothStateAsync) == BluetoothState.On;

        public BleStatus GetBleStatus() => Core.AsyncHelper.RunSync(GetBluetoothStateAsync).ToBleStatus();

        /// <summary>
        /// RSSI updates are switched off on every entry before the list is emptied, so removed
        /// entries stop updating.
        /// </summary>
        public void ClearNearbyDevices()
        {
            foreach (var device in NearbyDevices)
            {
                device.EnableUpdateRssi(false);
            }
            NearbyDevices.Clear();
        }

        public void Dispose()
        {
            adapter.DeviceDiscovered -= OnDeviceDiscovered;
            adapter.ScanTimeoutElapsed -= OnScanTimeoutElapsed;
        }
    }
}
