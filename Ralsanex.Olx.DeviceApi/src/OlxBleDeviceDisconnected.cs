/*
 * Event type with no fields beyond the inherited BLE device.
 */
namespace Ralsanex.Olx.DeviceApi
{
    public class OlxBleDeviceDisconnected : OlxBleDeviceEvent
    {
        public OlxBleDeviceDisconnected()
        {
        }
    }
}
