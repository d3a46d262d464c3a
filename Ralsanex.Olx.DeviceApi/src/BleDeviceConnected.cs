/*
 * Adds no members of its own and carries only the IDevice Device inherited from BleDeviceEvent.
 */
namespace Ralsanex.Olx.DeviceApi
{
    public class BleDeviceConnected: BleDeviceEvent
    {
    }
}
