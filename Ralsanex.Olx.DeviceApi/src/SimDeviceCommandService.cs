/*
 * Simulates the device command service as four characteristics whose reads and writes are
 * forwarded unchanged to the shared SimRestDeviceClient. Command is write-only, CommandDataLength
 * and CommandData are readable and writable, and CommandErrorCode is read-only; none of them
 * notifies. Writes use the default WithoutResponse write type, and the caller's byte array is
 * passed to the REST client as it is.
 */
using System;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Olx.DeviceApi
{
    internal class SimDeviceCommandService : SimDeviceServiceBase, IService
    {
        #region ctor

        public SimDeviceCommandService(SimBleDevice bleDevice, SimRestDeviceClient restClient)
            : base(bleDevice, restClient)
        { }

        #endregion

        #region IService

        public Guid Id => Core.GattUuids.DeviceCommandService;

        public string Name => "Device Command Service";

        #endregion

        /// <summary>
        /// Called from the base constructor, so the list is filled before this class's constructor
        /// body runs.
        /// </summary>
        protected override void Init()
        {
            // With no read delegate, reading Command returns the cached bytes, which stay null
            // until a write stores data.
            _chars.Add(new SimCharacteristic(Core.GattUuids.Command, "Command", null, this,
                null, OnWriteCommand, null));

            _chars.Add(new SimCharacteristic(Core.GattUuids.CommandDataLength, "CommandDataLength", null, this,
                OnReadDataLength, OnWriteDataLength, null));

            _chars.Add(new SimCharacteristic(Core.GattUuids.CommandData, "CommandData", null, this,
                OnReadData, OnWriteData, null));

            _chars.Add(new SimCharacteristic(Core.GattUuids.CommandErrorCode, "CommandErrorCode", null, this,
                OnReadErrorCode, null, null));
        }

        #region On Delegates

        /// <summary>
        /// Each delegate returns the REST client's result directly, so its success flag or bytes
        /// become the characteristic's result.
        /// </summary>
        async Task<bool> OnWriteCommand(byte[] data)
        {
            return await _restClient.PutCommandAsync(data);
        }

        async Task<bool> OnWriteDataLength(byte[] data)
        {
            return await _restClient.PutCommandDataLengthAsync(data);
        }

        async Task<bool> OnWriteData(byte[] data)
        {
            return await _restClient.PutCommandDataAsync(data);
        }

        async Task<byte[]> OnReadDataLength()
        {
            return await _restClient.GetCommandDataLengthAsync();
        }

        async Task<byte[]> OnReadData()
        {
            return await _restClient.GetCommandDataAsync();
        }

        async Task<byte[]> OnReadErrorCode()
        {
            return await _restClient.GetCommandErrorCodeAsync();
        }

        #endregion
    }
}
