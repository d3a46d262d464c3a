/*
 * Represents a device found nearby, pairing the app-level device with its BLE handle and a cached
 * signal strength. Rssi starts from the handle's value. While updating is enabled, a background
 * loop reads it again every five to eight seconds and raises RssiUpdated after each successful
 * read.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Olx.DeviceApi
{
    internal class NearbyDevice : INearbyDevice
    {
        private IDevice _bleDevice;
        private CancellationTokenSource _rssiUpdateCts;
        private Task _rssiUpdateTask;

        public NearbyDevice(IOlxDevice olxDevice, IDevice bleDevice, DateTimeOffset? lastConnectionTimestamp = null)
        {
            _bleDevice = bleDevice;
            Device = olxDevice;
            LastConnectionTimestamp = lastConnectionTimestamp;
            Rssi = _bleDevice.Rssi;
        }

        public event EventHandler RssiUpdated;

        public IOlxDevice Device { get; }
        public string Uuid => Device.Uuid;
        public string Name => Device.Name;
        public DateTimeOffset? LastConnectionTimestamp { get; }
        public int Rssi { get; private set; }

        /// <summary>
        /// Always stops any running loop first and blocks until it ends, so true restarts the loop
        /// and false only stops it.
        /// </summary>
        public void EnableUpdateRssi(bool enabled)
        {
            if (_rssiUpdateCts != null)
            {
                _rssiUpdateCts.Cancel();
                // Blocks the caller until the loop exits; the loop swallows the cancellation
                // exception from Task.Delay, so this wait does not throw for it.
                _rssiUpdateTask.Wait();
                _rssiUpdateTask = null;
                _rssiUpdateCts = null;
            }
            if (enabled)
            {
                _rssiUpdateCts = new CancellationTokenSource();
                _rssiUpdateTask = Task.Run(async () =>
                {
                    try
                    {
                        while (!_rssiUpdateCts.IsCancellationRequested)
                        {
                            await UpdateRssiAsync();
                            // Random delay from 5000 to 7999 ms, since the upper bound is
                            // exclusive, seeded from the clock; cancelling ends the delay early
                            // with an exception caught below.
                            await Task.Delay(new Random((int)DateTime.Now.Ticks).Next(5000, 8000), _rssiUpdateCts.Token);
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }

        }

        private async Task UpdateRssiAsync()
        {
            try
            {
                // Rssi and the event change only when the plugin reports a successful read;
                // failures are ignored and the loop goes on.
                if (await _bleDevice.UpdateRssiAsync())
                {
                    Rssi = _bleDevice.Rssi;
                    // Raised from the background loop.
                    RssiUpdated?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception) { }
        }
    }
}
