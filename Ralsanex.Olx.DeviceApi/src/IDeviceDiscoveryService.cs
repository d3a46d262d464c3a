using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Ralsanex.Olx.DeviceApi
{
    /// <summary>
    /// Scans fill NearbyDevices; ClearNearbyDevices empties it.
    /// </summary>
    public interface IDeviceDiscoveryService
    {
        ObservableCollection<INearbyDevice> NearbyDevices { get; }

        Task TryScanNearbyDevicesAsync();

        Task StopScanAsync();

        bool IsBleOn { get; }

        /// <summary>
        /// Time limit applied to a nearby-device scan.
        /// </summary>
        TimeSpan OlxBleScanTimeout { get; }

        /// <summary>
        /// Returns bluetooth adapter status
        /// </summary>
        BleStatus GetBleStatus();

        /// <summary>
        /// Removes all nearby devices from NearbyDevices
        /// </summary>
        void ClearNearbyDevices();
    }
}
