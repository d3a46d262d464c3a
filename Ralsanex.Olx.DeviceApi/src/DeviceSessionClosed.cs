/*
 * Derives from DeviceEvent and adds no members, so it carries no data.
 */
namespace Ralsanex.Olx.DeviceApi
{
    public class DeviceSessionClosed: DeviceEvent
    {
    }
}
