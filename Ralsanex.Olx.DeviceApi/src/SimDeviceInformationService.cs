/*
 * Simulates the device information service as five read-only characteristics: serial number,
 * firmware and hardware revisions, manufacturer name and model number. Each uses the read-only
 * constructor, so it starts with an empty byte array and has no write or notify delegate. Every
 * read is passed to the shared SimRestDeviceClient, and the bytes it returns go back to the caller
 * without being cached.
 */
using System;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Olx.DeviceApi
{
    internal class SimDeviceInformationService : SimDeviceServiceBase, IService
    {
        #region ctor

        public SimDeviceInformationService(SimBleDevice bleDevice, SimRestDeviceClient restClient)
            : base(bleDevice, restClient)
        { }

        #endregion

        #region IService

        public Guid Id => Core.GattUuids.DeviceInformationService;

        public string Name => "Device Information Service";

        #endregion

        /// <summary>
        /// The order of the additions here is the order GetCharacteristicsAsync reports them in.
        /// </summary>
        protected override void Init()
        {
            _chars.Add(new SimCharacteristic(Core.GattUuids.SerialNumber, "SerialNumber", this,
                OnReadSerialNumber));

            _chars.Add(new SimCharacteristic(Core.GattUuids.FirmwareRevision, "FirmwareRevision", this,
                OnReadFwRevision));

            _chars.Add(new SimCharacteristic(Core.GattUuids.HardwareRevision, "HardwareRevision", this,
                OnReadHwRevision));

            _chars.Add(new SimCharacteristic(Core.GattUuids.ManufacturerName, "ManufacturerName", this,
                OnReadManufacturerName));

            _chars.Add(new SimCharacteristic(Core.GattUuids.ModelNumber, "ModelNumber", this,
                OnReadModelNumber));
        }

        #region On Delegates

        /// <summary>
        /// No conversion happens here; the REST client's bytes are returned exactly as received.
        /// </summary>
        async Task<byte[]> OnReadSerialNumber()
        {
            return await _restClient.GetInfoSerialNumberAsync();
        }

        async Task<byte[]> OnReadFwRevision()
        {
            return await _restClient.GetInfoFwRevisionAsync();
        }

        async Task<byte[]> OnReadHwRevision()
        {
            return await _restClient.GetInfoHwRevisionAsync();
        }

        async Task<byte[]> OnReadManufacturerName()
        {
            return await _restClient.GetInfoManufacturerAsync();
        }

        async Task<byte[]> OnReadModelNumber()
        {
            return await _restClient.GetInfoModelAsync();
        }

        #endregion
    }
}
