/*
 * Groups everything for one BLE connection to an OPM device: the MTU, device information, the OPM
 * and BLE devices, and one instance of each service. It also implements IAsyncInitialization and
 * IDisposable.
 */
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Ralsanex.Opm.Core;

namespace Ralsanex.Opm.BleDeviceApi
{
    public interface IOpmSession : System.IDisposable, IAsyncInitialization
    {
        /// <summary>
        /// Mtu is the only settable member; every other property is read-only.
        /// </summary>
        int Mtu { get; set; }
        DeviceInformation DeviceInformation { get; }

        IOpmDevice OpmDevice { get; }

        IDevice BleDevice { get; }

        IOpmDeviceInformationService DeviceInformationService { get; }

        IOpmCurrentTimeService CurrentTimeService { get; }

        IOpmMeasurementService MeasurementService { get; }

        IOpmFirmwareUpdateService FirmwareUpdateService { get; }

        Task UnregisterAllNotifyCallbacksAsync();
    }
}
