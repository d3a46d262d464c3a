/*
 * Fixed GUIDs for the Bluetooth GATT services and characteristics a device exposes. Each
 * characteristic shares the first five hex digits of its service and counts up in the last three,
 * so ModelNumber through ManufacturerName belong to DeviceInformationService, ForgetMe and
 * WlanState to DeviceStateService, CalibrationDate to DeviceSettingsService, and the four command
 * entries to DeviceCommandService.
 */
using System;

namespace Ralsanex.Olx.Core
{
    public static class GattUuids
    {
        /// <summary>
        /// The four service GUIDs end their first group in 000.
        /// </summary>
        public static readonly Guid DeviceInformationService = new Guid("BD101000-AAB4-4F8B-B730-BC5FF6157570");
        public static readonly Guid DeviceStateService = new Guid("BD102000-AAB4-4F8B-B730-BC5FF6157570");
        public static readonly Guid DeviceSettingsService = new Guid("BD103000-AAB4-4F8B-B730-BC5FF6157570");
        public static readonly Guid DeviceCommandService = new Guid("BD104000-AAB4-4F8B-B730-BC5FF6157570");
        public static readonly Guid ModelNumber = new Guid("BD101001-AAB4-4F8B-B730-BC5FF6157570");
        public static readonly Guid SerialNumber = new Guid("BD101002-AAB4-4F8B-B730-BC5FF6157570");
        public static readonly Guid FirmwareRevision = new Guid("BD101003-AAB4-4F8B-B730-BC5FF6157570");
        public static readonly Guid HardwareRevision = new Guid("BD101004-AAB4-4F8B-B730-BC5FF6157570");
        public static readonly Guid ManufacturerName = new Guid("BD101005-AAB4-4F8B-B730-BC5FF6157570");
        public static readonly Guid ForgetMe = new Guid("BD102001-AAB4-4F8B-B730-BC5FF6157570");
        public static readonly Guid WlanState = new Guid("BD102002-AAB4-4F8B-B730-BC5FF6157570");
        public static readonly Guid CalibrationDate = new Guid("BD103001-AAB4-4F8B-B730-BC5FF6157570");
        /// <summary>
        /// Command, CommandDataLength, CommandData and CommandErrorCode are separate
        /// characteristics of the one command service.
        /// </summary>
        public static readonly Guid Command = new Guid("BD104001-AAB4-4F8B-B730-BC5FF6157570");
        public static readonly Guid CommandDataLength = new Guid("BD104002-AAB4-4F8B-B730-BC5FF6157570");
        public static readonly Guid CommandData = new Guid("BD104003-AAB4-4F8B-B730-BC5FF6157570");
        public static readonly Guid CommandErrorCode = new Guid("BD104004-AAB4-4F8B-B730-BC5FF6157570");
    }
}
