namespace Ralsanex.Opm.BleDeviceApi
{
    /// <summary>
    /// Tells how the meter packed the body bytes of a measurement, so the app picks the matching
    /// decompressor.
    /// </summary>
    public enum ResultCompressionType
    {
        /// <summary>
        /// Firmware sent measurement body bytes without compression
        /// </summary>
        None = 0,

        /// <summary>
        /// Firmware sent measurement body bytes with deflate compression without header.
        /// Standard: IETF RFC 1951
        /// Size Win: 58.21%
        /// </summary>
        Deflate = 1,

        /// <summary>
        /// Firmware sent measurement body bytes with Deflate with zlib-specific header.
        /// Standard: IETF RFC 1950
        /// Size Win: 58.20%
        /// </summary>
        Zlib = 2,

        /// <summary>
        /// Firmware sent measurement body bytes with Deflate compression with gzip-specific header.
        /// Standard: IETF RFC 1952
        /// Size Win: 58.20%
        /// </summary>
        Gzip = 3,

        /// <summary>
        /// Firmware sent measurement's body bytes with Deflate compression with zip-specific header.
        /// Size Win: 57.95%
        /// Compression API support: Android (True), iOS (False)
        /// Android Min API 21
        /// </summary>
        Zip = 4,
    }
}
