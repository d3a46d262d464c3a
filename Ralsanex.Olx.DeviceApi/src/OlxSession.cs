/*
 * Holds one live connection to a device together with the four services that talk to it. The
 * constructor records the MTU, creates the services through the factory and starts Initialize
 * without awaiting it; OlxSessionManager awaits Initialization before announcing the session.
 * Initialization merges stored details from the repository, registers for state notifications,
 * reads device information and the measure lookup, sets the device clock and possibly its time
 * zone, then stamps and stores the connection time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Device;
using Ralsanex.Olx.Core.Encoding;
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Olx.DeviceApi
{
    internal class OlxSession : IOlxSession
    {
        /// <summary>
        /// 23 bytes is the default BLE ATT MTU, kept unless a larger value was negotiated.
        /// </summary>
        private const int InitialMtu = 23;

        public int Mtu { get; set; } = InitialMtu;

        private readonly IDevicesRepository _devicesRepo;

        /// <summary>
        /// Passed to the service calls in Initialize and checked after the clock is set.
        /// </summary>
        private readonly CancellationToken cancellationToken;

        public OlxSession(IOlxDevice olxDevice, IDevice bleDevice, IOlxDeviceServiceFactory olxDeviceServiceFactory,
            IDevicesRepository devicesRepo, int mtuNegociated, CancellationToken cancellationToken)
        {
            _devicesRepo = devicesRepo;
            this.cancellationToken = cancellationToken;

            // Seeded from the device's identity; the other fields are filled from the repository
            // and the services during Initialize.
            DeviceInformation = new DeviceInformation(olxDevice.CreateIdentity());
            OlxDevice = olxDevice;
            BleDevice = bleDevice;

            // Zero or a negative value keeps the default of 23.
            if (mtuNegociated > 0)
            {
                Mtu = mtuNegociated;
            }

            DeviceInformationService = olxDeviceServiceFactory.CreateDeviceInformationService(this);
            DeviceStateService = olxDeviceServiceFactory.CreateDeviceStateService(this);
            DeviceSettingsService = olxDeviceServiceFactory.CreateDeviceSettingsService(this);
            DeviceCommandService = olxDeviceServiceFactory.CreateDeviceCommandService(this);

            // Started without awaiting; its exceptions reach only whoever awaits Initialization.
            Initialization = Initialize();
        }

        public DeviceInformation DeviceInformation { get; }
        public IOlxDevice OlxDevice { get; }
        public IDevice BleDevice { get; }
        public IOlxDeviceInformationService DeviceInformationService { get; }
        public IOlxDeviceStateService DeviceStateService { get; }
        public IOlxDeviceSettingsService DeviceSettingsService { get; }
        public IOlxDeviceCommandService DeviceCommandService { get; }
        public Task Initialization { get; protected set; }

        private async Task Initialize()
        {
            // Only serial, model, manufacturer and hardware are copied from the stored entry;
            // firmware, calibration date and connection time are not.
            DeviceInformation storedDevInfo = await _devicesRepo.GetByUuidAsync(DeviceInformation.Uuid);

            if (storedDevInfo != null)
            {
                DeviceInformation.Serial = storedDevInfo.Serial;
                DeviceInformation.Model = storedDevInfo.Model;
                DeviceInformation.Manufacturer = storedDevInfo.Manufacturer;
                DeviceInformation.Hardware = storedDevInfo.Hardware;
            }

            // These calls run in this order, each awaited; DeviceConnectInfo is read only after
            // all three complete.
            await DeviceStateService.RegisterNotifyCallbackAsync();
            await DeviceInformationService.GetDeviceInformationAsync(cancellationToken);
            await DeviceCommandService.GetAndStoreMeasureJsonLookupAsync(cancellationToken);

            DeviceConnectInfo devInfo = DeviceCommandService.DeviceConnectInfo;

            TimeZoneInfo timeZone = null;

            // The local time zone is sent only when sync is enabled and the hash of its serialized
            // form differs from the one the device reported; otherwise null is passed, and the
            // date and time are still set.
            if (devInfo.SyncTimeZoneEnabled)
            {
                TimeZoneInfo newTimeZone = TimeZoneInfo.Local;
                var newTimeZoneHashCode = newTimeZone.ToSerializedString().ComputeHash();

                if (!devInfo.TimeZoneHashCode.HashEquals(newTimeZoneHashCode))
                {
                    timeZone = newTimeZone;
                }
            }

            await DeviceSettingsService.SetSystemDateTimeAsync(timeZone, cancellationToken);
            // Checked here, so a cancelled open stops before the connection time is recorded and
            // stored.
            cancellationToken.ThrowIfCancellationRequested();

            DeviceInformationService.SetLastTimeConnection(DateTime.Now);
            await DeviceInformationService.StoreAsync();
        }

        /// <summary>
        /// Disposes all four services; OlxSessionManager calls this before it replaces or closes
        /// the session.
        /// </summary>
        public virtual void Dispose()
        {
            DeviceInformationService.Dispose();
            DeviceStateService.Dispose();
            DeviceSettingsService.Dispose();
            DeviceCommandService.Dispose();
        }
    }
}
