// Stand-in for Plugin.BLE: CrossBluetoothLE.Current, the radio (always On: there is no phone radio here) and its
// adapter, which scans, connects and disconnects the simulated peripherals held in SimulatedPeripherals.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Simulation;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        static readonly Lazy<IBluetoothLE> current = new Lazy<IBluetoothLE>(() => new BluetoothLE());

        public static IBluetoothLE Current => current.Value;
    }

    internal class BluetoothLE : IBluetoothLE
    {
        public BluetoothLE()
        {
            Adapter = new Adapter();
        }

        /// <summary>
        /// This stub always reports On and never raises StateChanged. Plugin.BLE reports the
        /// platform radio's actual state and raises StateChanged when it changes.
        /// </summary>
        public BluetoothState State => BluetoothState.On;

        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        public IAdapter Adapter { get; }
    }

    internal class Adapter : IAdapter
    {
        readonly object sync = new object();
        readonly Dictionary<Guid, SimulatedDevice> connected = new Dictionary<Guid, SimulatedDevice>();
        CancellationTokenSource scanCts;

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        public bool IsScanning { get; private set; }

        public int ScanTimeout { get; set; } = 10000;

        /// <summary>
        /// Reports every registered peripheral that passes the filter (once, unless duplicates are allowed), then ends
        /// the scan with ScanTimeoutElapsed after ScanTimeout milliseconds. The call returns once the devices are reported.
        /// </summary>
        public Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            scanCts?.Cancel();
            var cts = scanCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            IsScanning = true;
            var seen = new HashSet<Guid>();
            foreach (var peripheral in SimulatedPeripherals.All)
            {
                if (serviceUuids != null && serviceUuids.Length > 0 && !peripheral.Services.Any(s => serviceUuids.Contains(s.Id)))
                    continue;
                var device = new SimulatedDevice(peripheral);
                if (deviceFilter != null && !deviceFilter(device))
                    continue;
                if (!allowDuplicatesKey && !seen.Add(device.Id))
                    continue;
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
            }
            Task.Delay(ScanTimeout, cts.Token).ContinueWith(t =>
            {
                if (t.IsCanceled)
                    return;
                IsScanning = false;
                ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
            });
            // The task completes at once, unlike Plugin.BLE, where it completes only when the scan
            // stops by timeout or cancellation. IsScanning stays true until the timer above runs
            // out or StopScanningForDevicesAsync is called.
            return Task.CompletedTask;
        }

        public Task StopScanningForDevicesAsync()
        {
            scanCts?.Cancel();
            IsScanning = false;
            return Task.CompletedTask;
        }

        public Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var peripheral = SimulatedPeripherals.All.FirstOrDefault(p => p.Id == deviceGuid);
            if (peripheral == null)
                throw new DeviceConnectionException(deviceGuid, null, $"Device {deviceGuid} not found.");
            var device = new SimulatedDevice(peripheral);
            device.Connect(this);
            lock (sync)
                connected[device.Id] = device;
            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = device });
            return Task.FromResult<IDevice>(device);
        }

        /// <summary>Drops the link; DeviceDisconnected is raised once, when a connected device is disconnected.</summary>
        public Task DisconnectDeviceAsync(IDevice device)
        {
            bool wasConnected;
            lock (sync)
                wasConnected = connected.Remove(device.Id);
            (device as SimulatedDevice)?.Disconnect();
            if (wasConnected)
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device });
            return Task.CompletedTask;
        }

        /// <summary>The peripheral dropped the link on its own: the connected device is reported lost.</summary>
        internal void OnConnectionLost(SimulatedDevice device)
        {
            lock (sync)
                connected.Remove(device.Id);
            DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device, ErrorMessage = "Connection lost" });
        }
    }
}
