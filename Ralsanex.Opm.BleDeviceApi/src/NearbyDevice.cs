/*
 * Represents one scanned device by pairing its device object with the plugin's BLE device, and
 * exposes the last known signal strength; Uuid and Name come from the device object. Turning
 * updates on starts a background loop that polls the BLE device for a new RSSI at random intervals
 * and raises RssiUpdated after each successful read. Turning them off cancels that loop and waits
 * for it to end.
 */
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.Opm.BleDeviceApi
{
    public sealed class NearbyDevice : INearbyDevice
    {
        private readonly IDevice bleDevice;

        /// <summary>
        /// Both fields are null whenever no update loop runs, and they are set and cleared
        /// together.
        /// </summary>
        private CancellationTokenSource rssiUpdateCts;
        private Task rssiUpdateTask;

        public NearbyDevice(IOpmDevice opmDevice, IDevice bleDevice, DateTimeOffset? lastConnectionTimestamp = default)
        {
            this.bleDevice = bleDevice;

            Device = opmDevice;
            LastConnectionTimestamp = lastConnectionTimestamp;
            Rssi = this.bleDevice.Rssi;
        }

        public event EventHandler RssiUpdated;

        public IOpmDevice Device { get; }

        public string Uuid => Device.Uuid;
        public string Name => Device.Name;

        public DateTimeOffset? LastConnectionTimestamp { get; }

        public int Rssi { get; private set; }

        public void EnableUpdateRssi(bool enabled)
        {
            // Any running loop is stopped first, so calling with true twice restarts the loop
            // rather than running two; Wait blocks the caller until the old loop has exited.
            if (rssiUpdateCts != null)
            {
                rssiUpdateCts.Cancel();

                rssiUpdateTask.Wait();
                rssiUpdateTask = null;
                rssiUpdateCts = null;
            }

            if(enabled)
            {
                rssiUpdateCts = new CancellationTokenSource();

                rssiUpdateTask = Task.Run(async () =>
                {
                    try
                    {
                        while (!rssiUpdateCts.IsCancellationRequested)
                        {
                            await UpdateRssiAsync();
                            // Waits 5000 to 7999 ms, since Next excludes its upper bound;
                            // cancelling during the delay throws, and the catch below ends the
                            // loop quietly.
                            await Task.Delay(new Random((int)DateTime.Now.Ticks).Next(5000, 8000), rssiUpdateCts.Token);
                        }
                    }
#pragma warning disable CA1031 // Do not catch general exception types
                    catch (Exception)
#pragma warning restore CA1031 // Do not catch general exception types
                    {
                    }
                });
            }
        }

        private async Task UpdateRssiAsync()
        {
            try
            {
                // Rssi and the event change only when the plugin reports a successful read, so a
                // failed read leaves the old value.
                if (await bleDevice.UpdateRssiAsync())
                {
                    Rssi = bleDevice.Rssi;
                    RssiUpdated?.Invoke(this, EventArgs.Empty);
                }
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception)
#pragma warning restore CA1031 // Do not catch general exception types
            {
            }
        }
    }
}
