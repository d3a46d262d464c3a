/*
 * Derives from DeviceEvent and adds no members, so it carries no data.
 */
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Olx.DeviceApi
{
    public class DeviceConnectionStarted: DeviceEvent
    {
    }
}
