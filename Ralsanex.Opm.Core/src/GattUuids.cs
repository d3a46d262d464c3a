using System;

namespace Ralsanex.Opm.Core
{
    //ref: https://www.bluetooth.com/specifications/gatt/services
    public static class GattUuids
    {
        /// <summary>
        /// Device Information Service UUID
        /// </summary>
        public static readonly Guid DeviceInformationService = new Guid("0000180a-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// Current Time Service UUID
        /// </summary>
        public static readonly Guid CurrentTimeService = new Guid("00001805-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// OPM result service UUID
        /// </summary>
        public static readonly Guid ResultService = new Guid("74750100-073E-44BE-B59A-6D19715FA22E");

        /// <summary>
        /// Firmware Update Service UUID
        /// </summary>
        public static readonly Guid FirmwareUpdateService = new Guid("5a210006-d327-41e3-a9b9-030e192324ad ");

        /// <summary>
        /// Power Management Service UUID
        /// </summary>
        public static readonly Guid PowerManagementService = new Guid("5a210400-d327-41e3-a9b9-030e192324ad ");

        /// <summary>
        /// Manufacturer Name UUID
        /// </summary>
        public static readonly Guid ManufacturerName = new Guid("00002a29-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// Model Number UUID
        /// </summary>
        public static readonly Guid ModelNumber = new Guid("00002a24-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// Serial Number UUID
        /// </summary>
        public static readonly Guid SerialNumber = new Guid("00002a25-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// Hardware Revision UUID
        /// </summary>
        public static readonly Guid HardwareRevision = new Guid("00002a27-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// Firmware Revision UUID
        /// </summary>
        public static readonly Guid FirmwareRevision = new Guid("00002a26-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// Software Revision UUID
        /// </summary>
        public static readonly Guid SoftwareRevision = new Guid("00002a28-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// Current Time UUID
        /// </summary>
        public static readonly Guid CurrentTimeCharacteristic = new Guid("00002A2B-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// OPM result command control point characteristic UUID
        /// </summary>
        public static readonly Guid ResultCommandControlPoint = new Guid("74750104-073E-44BE-B59A-6D19715FA22E");

        /// <summary>
        /// OPM result information characteristic UUID
        /// </summary>
        public static readonly Guid ResultInformationCharacteristic = new Guid("74750102-073E-44BE-B59A-6D19715FA22E");

        /// <summary>
        /// OPM result data characteristic UUID
        /// </summary>
        public static readonly Guid ResultDataCharacteristic = new Guid("74750105-073E-44BE-B59A-6D19715FA22E");

        /// <summary>
        /// OPM firmware update command characteristic UUID
        /// </summary>
        public static readonly Guid FirmwareUpdateCommand    = new Guid("5a211002-d327-41e3-a9b9-030e192324ad");

        /// <summary>
        /// OPM firmware update error handling characteristic UUID
        /// </summary>
        public static readonly Guid UpdateErrorHandling      = new Guid("5a211003-d327-41e3-a9b9-030e192324ad");

        /// <summary>
        /// OPM firmware update state characteristic UUID
        /// </summary>
        public static readonly Guid FirmwareUpdateState      = new Guid("5a211004-d327-41e3-a9b9-030e192324ad");

        /// <summary>
        /// OPM check for update characteristic UUID
        /// </summary>
        public static readonly Guid CheckForUpdateRequest    = new Guid("5a211005-d327-41e3-a9b9-030e192324ad");

        /// <summary>
        /// OPM software tags characteristic
        /// </summary>
        public static readonly Guid SoftwareTags        = new Guid("5a211006-d327-41e3-a9b9-030e192324ad");
    }
}
