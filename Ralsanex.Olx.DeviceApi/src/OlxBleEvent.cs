/*
 * Empty base type; OlxBleStatusChanged derives from it.
 */
namespace Ralsanex.Olx.DeviceApi
{
    public class OlxBleEvent
    {
        public OlxBleEvent()
        {
        }
    }
}
