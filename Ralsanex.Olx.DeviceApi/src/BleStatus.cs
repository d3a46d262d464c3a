namespace Ralsanex.Olx.DeviceApi
{
    /// <summary>
    /// Available statuses of bluetooth adapter
    /// </summary>
    public enum BleStatus
    {
        /// <summary>
        /// Unknown comes first, so it is the default value of this enum.
        /// </summary>
        Unknown,
        Unavailable,
        Unauthorized,
        TurningOn,
        On,
        TurningOff,
        Off,
        /// <summary>A device is linked (connected); the radio states never map to it.</summary>
        Linked,
    }
}
