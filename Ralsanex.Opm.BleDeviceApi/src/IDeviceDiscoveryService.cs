/*
 * Declares scanning for nearby devices into an observable collection, plus Bluetooth status
 * queries.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Ralsanex.Opm.BleDeviceApi
{
    public interface IDeviceDiscoveryService
    {
        #region Properties

        ObservableCollection<INearbyDevice> NearbyDevices { get; }

        bool IsBleOn { get; }
        #endregion

        #region Methods

        Task TryScanNearbyDevicesAsync();

        /// <summary>
        /// The alert flag defaults to true; pass false to stop without the no-device-found alert.
        /// </summary>
        Task StopScanAsync(bool displayNoDeviceFoundAlert = true);

        BleStatus GetBleStatus();

        void ClearNearbyDevices();

        #endregion
    }
}
