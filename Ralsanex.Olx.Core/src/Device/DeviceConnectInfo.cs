using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralsanex.Olx.Core.Device
{
    /// <summary>
    ///     When connected to a test device this object represents information 
    /// return about the device.
    /// </summary>
    [DataContract(Name = "OlxDeviceConnectInfo")]
    public class DeviceConnectInfo
    {
        /// <summary>
        /// Only properties marked DataMember are serialized, under the short names "1" to "6", so
        /// renaming one changes the wire format. ApiVersion has no DataMember, so it is never sent
        /// and reads 0 after deserialization.
        /// </summary>
        private byte apiVersion;
        private Dictionary<string, string> encodedJsonNameLookup;
        private bool syncTimeZoneEnabled;
        private byte[] timeZoneHashCode;
        private string softwareVersion;
        private string hardwareVersion;
        private string uniqueId;

        /// <summary>
        /// Creates an empty DeviceConnectInfo instance using default
        /// constructor values.
        /// </summary>
        public DeviceConnectInfo()
        {
            // Starts non-null for instances built in code, and the setter keeps it non-null from
            // then on.
            encodedJsonNameLookup = new Dictionary<string, string>();
        }

        #region Properties

        /// <summary>
        /// API version supported by the device.
        /// </summary>
        public byte ApiVersion
        {
            get { return apiVersion; }
            set { apiVersion = value; }
        }

        /// <summary>
        /// Encoded tag names for serialization.
        /// </summary>
        [DataMember(IsRequired = false, Name = "1")]
        public Dictionary<String, String> EncodedJsonNameLookup
        {
            get { return encodedJsonNameLookup; }
            set 
            {
                // Null is rejected so callers can enumerate the lookup without a null check.
                if (value == null) throw new ArgumentNullException();
                encodedJsonNameLookup = value;
            }
        }

        /// <summary>
        /// <c>True</c> if the device supports the Time Zone protocol.
        /// </summary>
        [DataMember(IsRequired = false, Name = "2")]
        public bool SyncTimeZoneEnabled
        {
            get { return syncTimeZoneEnabled; }
            set { syncTimeZoneEnabled = value; }
        }

        /// <summary>
        /// A hash of the Win32 time zone info saved in the device to be used
        /// to see if it matches the PC guest.  If <c>syncTimeZoneEnabled</c>
        /// is <c>False</c> this will be <c>null</c>.
        /// </summary>
        [DataMember(IsRequired = false, Name = "3")]
        public byte[] TimeZoneHashCode
        {
            // The array reference is stored and returned as is, so a caller changing its contents
            // changes this object.
            get { return timeZoneHashCode; }
            set { timeZoneHashCode = value; }
        }

        /// <summary>
        /// Software version of device (if available).
        /// </summary>
        [DataMember(IsRequired = false, Name = "4", EmitDefaultValue=false)]
        public string SoftwareVersion
        {
            // EmitDefaultValue=false here and on HardwareVersion and UniqueId leaves the member
            // out when it is null, so absent and null read back the same.
            get { return softwareVersion; }
            set { softwareVersion = value; }
        }

        /// <summary>
        /// Hardware version of device (if available).
        /// </summary>
        [DataMember(IsRequired = false, Name = "5", EmitDefaultValue = false)]
        public string HardwareVersion
        {
            get { return hardwareVersion; }
            set { hardwareVersion = value; }
        }

        /// <summary>
        /// Unique ID of device (if available).
        /// </summary>
        [DataMember(IsRequired = false, Name = "6", EmitDefaultValue = false)]
        public string UniqueId
        {
            get { return uniqueId; }
            set { uniqueId = value; }
        }
        #endregion
    }
}
