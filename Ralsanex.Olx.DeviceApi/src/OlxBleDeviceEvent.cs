/*
 * Abstract base that gives BLE device events a settable plugin device.
 */
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Olx.DeviceApi
{
    public abstract class OlxBleDeviceEvent
    {
        public IDevice Device { get; set; }
    }
}
