/*
 * Empty base class with no members; BleStatusChanged derives from it.
 */
namespace Ralsanex.Olx.DeviceApi
{
    public class BleEvent
    {
    }
}
