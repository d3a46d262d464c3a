/*
 * Empty base class; the connection-started, connection-completed and session-opened and
 * session-closed types derive from it.
 */
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Olx.DeviceApi
{
    public class DeviceEvent
    {
    }
}
