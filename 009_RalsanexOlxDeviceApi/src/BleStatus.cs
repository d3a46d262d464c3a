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
    }
}
