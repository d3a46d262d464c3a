/*
 * Event type with no fields beyond the inherited BLE device.
 */
namespace Ralsanex.Olx.DeviceApi
{
    public class OlxBleDeviceConnectionLost : OlxBleDeviceEvent
    {
        public OlxBleDeviceConnectionLost()
        {
        }
    }
}
