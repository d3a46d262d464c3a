/*
 * Enumerates Bluetooth LE adapter states; Unknown is zero, so it is the default.
 */
namespace Ralsanex.Opm.BleDeviceApi
{
    public enum BleStatus
    {
        Unknown,

        Unavailable,

        Unauthorized,

        TurningOn,

        On,

        TurningOff,

        Off
    }
}
