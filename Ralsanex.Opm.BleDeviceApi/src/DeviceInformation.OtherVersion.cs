/*
 * Device identity with an optional last connection time, written to JSON through
 * OutputTimestampJsonConverter.
 */
using Ralsanex.Opm.Core;
using Newtonsoft.Json;
using System;

namespace Ralsanex.Opm.BleDeviceApi
{
    public class DeviceInformation : DeviceIdentity
    {
        [JsonConverter(typeof(OutputTimestampJsonConverter))]
        public DateTimeOffset? LastConnectionTimestamp { get; set; }
    }
}
