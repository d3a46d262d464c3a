/*
 * Holds descriptive and timing data for one device on top of its identity. OpmSession fills the
 * descriptive fields from a repository record before it queries the device information service.
 */
using Ralsanex.Opm.Core;
using System;

namespace Ralsanex.Opm.BleDeviceApi
{
    public sealed class DeviceInformation : DeviceIdentity
    {
        public DeviceInformation()
            : base(string.Empty, string.Empty)
        { }

        /// <summary>
        /// Copies only Uuid and Name from the given identity; every other property starts out null.
        /// </summary>
        public DeviceInformation(DeviceIdentity identity)
            : base(identity.Uuid, identity.Name)
        { }

        public string Model { get; set; }
        public string Serial { get; set; }
        public string Manufacturer { get; set; }
        public string Firmware { get; set; }
        public string Software { get; set; }
        public string Hardware { get; set; }

        public DateTimeOffset? CalibrationDate { get; set; }

        public DateTimeOffset? LastConnectionTimestamp { get; set; }
    }
}
