/*
 * Derives from BleEvent and carries one settable BleStatus value.
 */
namespace Ralsanex.Olx.DeviceApi
{
    public class BleStatusChanged: BleEvent
    {
        public BleStatus BleStatus { get; set; }
    }
}
