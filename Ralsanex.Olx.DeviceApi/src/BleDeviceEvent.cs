/*
 * Abstract base that gives BleDeviceConnected, BleDeviceConnectionLost and BleDeviceDisconnected a
 * settable Plugin.BLE IDevice.
 */
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Olx.DeviceApi
{
    public abstract class BleDeviceEvent
    {
        public IDevice Device { get; set; }
    }
}
