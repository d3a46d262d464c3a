/*
 * Simulates the device settings service with a single CalibrationDate characteristic stored
 * locally, not on the REST client. Reads encode the stored date as Unix time with BitConverter,
 * and writes decode the bytes back through TimeHelper.
 */
using System;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Olx.DeviceApi
{
    internal class SimDeviceSettingsService : SimDeviceServiceBase, IService
    {
        #region Members

        /// <summary>
        /// Starts at construction time; a C# field initializer runs before the base constructor
        /// calls Init.
        /// </summary>
        DateTimeOffset _calibrationDate = DateTimeOffset.Now;

        #endregion

        #region ctor

        public SimDeviceSettingsService(SimBleDevice bleDevice, SimRestDeviceClient restClient)
            : base(bleDevice, restClient)
        { }

        #endregion

        #region IService

        public Guid Id => Core.GattUuids.DeviceSettingsService;

        public string Name => "Device Settings Service";

        #endregion

        protected override void Init()
        {
            _chars.Add(new SimCharacteristic(Core.GattUuids.CalibrationDate, "CalibrationDate", new byte[1], this,
                OnReadCalibDate, OnWriteCalibDate, null));
        }

        #region On Delegates

        Task<byte[]> OnReadCalibDate()
        {
            // BitConverter uses the machine's byte order, and the byte count depends on the type
            // ToUnixTime returns.
            var data = BitConverter.GetBytes(TimeHelper.ToUnixTime(_calibrationDate.LocalDateTime));
            return Task.FromResult(data);
        }

        Task<bool> OnWriteCalibDate(byte[] data)
        {
            _calibrationDate = TimeHelper.ToDateTimeOffsetFromUnixTimeBytes(data);
            // Reports success whenever the bytes have been decoded.
            return Task.FromResult(true);
        }

        #endregion
    }
}
