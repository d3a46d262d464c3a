/*
 * Derives from DeviceEvent and adds a settable Connected flag, with no device reference.
 */
namespace Ralsanex.Olx.DeviceApi
{
    public class DeviceConnectionCompleted: DeviceEvent
    {
        public bool Connected { get; set; }
    }
}
