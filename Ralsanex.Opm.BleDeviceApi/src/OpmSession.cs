/*
 * Holds everything tied to one connected device: the device, its BLE connection, the negotiated
 * MTU, cached device information and four services built by the factory with this session passed
 * in. The constructor starts Initialize and stores its task in Initialization, so callers must
 * await that task before relying on the session. Initialize merges any stored record into
 * DeviceInformation. It then reads information from the device, records the connection time,
 * caches the data, syncs the clock and registers the firmware notify callback.
 */
using Ralsanex.Opm.Core;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.Opm.BleDeviceApi
{
    internal sealed class OpmSession : IOpmSession, IDisposable, IAsyncInitialization
    {
        /// <summary>
        /// Used only until the constructor assigns mtuNegotiated.
        /// </summary>
        private const int INITIAL_MTU = 23;

        private readonly IDevicesRepository devicesRepo;

        private readonly CancellationToken cancellationToken;

        public int Mtu { get; set; } = INITIAL_MTU;

        public OpmSession(IOpmDevice opmDevice, IDevice bleDevice,
            IOpmDeviceServiceFactory opmDeviceServiceFactory, IDevicesRepository devicesRepo,
            int mtuNegotiated, CancellationToken cancellationToken)
        {
            this.devicesRepo = devicesRepo;
            this.cancellationToken = cancellationToken;

            DeviceInformation = new DeviceInformation(opmDevice.CreateIdentity());

            OpmDevice = opmDevice;
            BleDevice = bleDevice;

            Mtu = mtuNegotiated;

            // The services are created before Initialize starts because Initialize calls them, and
            // each one receives this partly built session.
            DeviceInformationService = opmDeviceServiceFactory.CreateDeviceInformationService(this);
            CurrentTimeService = opmDeviceServiceFactory.CreateCurrentTimeService(this);
            MeasurementService = opmDeviceServiceFactory.CreateMeasurementService(this);
            FirmwareUpdateService = opmDeviceServiceFactory.CreateFirmwareUpdateService(this);

            Initialization = Initialize();
        }

        public DeviceInformation DeviceInformation { get; }

        public IOpmDevice OpmDevice { get; }
        public IDevice BleDevice { get; }

        public IOpmDeviceInformationService DeviceInformationService { get; }
        public IOpmCurrentTimeService CurrentTimeService { get; }
        public IOpmMeasurementService MeasurementService { get; }
        public IOpmFirmwareUpdateService FirmwareUpdateService { get; }

        public Task Initialization { get; set; }

        private async Task Initialize()
        {
            var device = await devicesRepo.GetByUuidAsync(DeviceInformation.Uuid);

            // With no stored record for this Uuid, the descriptive fields keep their initial null
            // values at this point.
            if (device != null)
            {
                DeviceInformation.Serial = device.Serial;
                DeviceInformation.Model = device.Model;
                DeviceInformation.Manufacturer = device.Manufacturer;
                DeviceInformation.Firmware = device.Firmware;
                DeviceInformation.Software = device.Software;
                DeviceInformation.Hardware = device.Hardware;
            }

            await DeviceInformationService.GetDeviceInformationAsync(cancellationToken);
            DeviceInformationService.SetLastTimeConnection(DateTime.Now);
            await DeviceInformationService.StoreDeviceInfoToCacheAsync();

            await CurrentTimeService.SyncCurrentDateTimeToPx1();

            // Cancellation is checked here only, after the clock sync and before the firmware
            // callback is registered; earlier steps see the token only through
            // GetDeviceInformationAsync.
            cancellationToken.ThrowIfCancellationRequested();

            await FirmwareUpdateService.RegisterNotifyCallbackAsync();
        }

        public async Task UnregisterAllNotifyCallbacksAsync()
        {
            await MeasurementService?.UnregisterNotifyCallbackAsync();
            await FirmwareUpdateService?.UnregisterNotifyCallbackAsync();
        }

        public void Dispose()
        {
            DeviceInformationService.Dispose();
            CurrentTimeService.Dispose();
            MeasurementService.Dispose();
            FirmwareUpdateService.Dispose();
        }
    }
}
