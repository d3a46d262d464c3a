/*
 * Extends a device identity with descriptive fields and timestamps, which DevicesRepository stores
 * as JSON.
 */
using System;
using Ralsanex.Olx.Core;


namespace Ralsanex.Olx.DeviceApi
{
    public class DeviceInformation : DeviceIdentity
    {
        /// <summary>
        /// Empty uuid and name with kind Ox1; the repository's JSON deserialization can build
        /// instances through this constructor.
        /// </summary>
        public DeviceInformation() : base(string.Empty, string.Empty, DeviceKind.Ox1)
        {
        }

        public DeviceInformation(DeviceIdentity identity) : base(identity.Uuid, identity.Name, identity.Kind)
        {
        }

        public string Model { get; set; }
        public string Serial { get; set; }
        public string Manufacturer { get; set; }
        public string Firmware { get; set; }
        public string Hardware { get; set; }
        public DateTimeOffset? CalibrationDate { get; set; }
        /// <summary>
        /// The repository treats the last stored entry with this value set as the last connected
        /// device.
        /// </summary>
        public DateTimeOffset? LastConnectionTimestamp { get; set; }
    }
}
