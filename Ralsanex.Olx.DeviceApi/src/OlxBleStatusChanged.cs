/*
 * Event carrying a BleStatus, a value ToBleStatus can produce.
 */
namespace Ralsanex.Olx.DeviceApi
{
    public class OlxBleStatusChanged : OlxBleEvent
    {
        public BleStatus BleStatus { get; set; }
    }
}
