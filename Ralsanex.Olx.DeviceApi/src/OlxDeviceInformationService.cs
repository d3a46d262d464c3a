/*
 * Reads the device's identity strings from the information service and keeps them on the session's
 * DeviceInformation, which StoreAsync then saves to the devices repository.
 * GetDeviceInformationAsync queries only the fields that are still null or empty, so once all five
 * are known a repeat call makes no device reads. SetLastTimeConnection sets the timestamp that a
 * later store will save.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.Olx.Core;

namespace Ralsanex.Olx.DeviceApi
{
    internal class OlxDeviceInformationService : OlxDeviceServiceBase, IOlxDeviceInformationService
    {
        private readonly IDevicesRepository _devicesRepo;

        public OlxDeviceInformationService(
            IMessageHub msgHub,
            IOlxSession session,
            ICommunicationAdapter adapter,
            IDevicesRepository devicesRepo)
                : base(GattUuids.DeviceInformationService, msgHub, session, adapter) 
                    => (_devicesRepo) = (devicesRepo);

        public async Task GetDeviceInformationAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Fields are filled in a fixed order. If a read throws, the fields already read
                // stay set and the rest wait for a later call; the exception is absorbed unless it
                // is a cancellation.
                if (string.IsNullOrEmpty(this.Session.DeviceInformation.Serial))
                {
                    this.Session.DeviceInformation.Serial = await this.GetValueAsStringAsync(GattUuids.SerialNumber, cancellationToken);
                }

                if (string.IsNullOrEmpty(this.Session.DeviceInformation.Model))
                {
                    this.Session.DeviceInformation.Model = await this.GetValueAsStringAsync(GattUuids.ModelNumber, cancellationToken);
                }

                if (string.IsNullOrEmpty(this.Session.DeviceInformation.Manufacturer))
                {
                    this.Session.DeviceInformation.Manufacturer = await this.GetValueAsStringAsync(GattUuids.ManufacturerName, cancellationToken);
                }

                if (string.IsNullOrEmpty(this.Session.DeviceInformation.Hardware))
                {
                    this.Session.DeviceInformation.Hardware = await this.GetValueAsStringAsync(GattUuids.HardwareRevision, cancellationToken);
                }

                if (string.IsNullOrEmpty(this.Session.DeviceInformation.Firmware))
                {
                    this.Session.DeviceInformation.Firmware = await this.GetValueAsStringAsync(GattUuids.FirmwareRevision, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        public void SetLastTimeConnection(DateTime dateTime)
            => this.Session.DeviceInformation.LastConnectionTimestamp = (DateTimeOffset)(dateTime);

        /// <summary>
        /// This is not wrapped in HandleException, so repository failures reach the caller.
        /// </summary>
        public async Task StoreAsync() => await _devicesRepo.SaveAsync(this.Session.DeviceInformation);

        private async Task<string> GetValueAsStringAsync(Guid guid, CancellationToken cancellationToken)
        {
            // The adapter read takes no token, so cancellation is checked only before each read
            // starts.
            cancellationToken.ThrowIfCancellationRequested();
            return await this.Adapter.GetValueAsStringAsync(this.Session, GattUuids.DeviceInformationService, guid);
        }
    }
}
