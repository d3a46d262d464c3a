/*
 * Creates OPM devices from a stored DeviceIdentity or from a BLE device, and pairs one with its
 * BLE device as a nearby device.
 */
using Plugin.BLE.Abstractions.Contracts;
using Ralsanex.Opm.Core;

using System;

namespace Ralsanex.Opm.BleDeviceApi
{
    public interface IOpmDeviceFactory
    {
        /// <summary>
        /// Omitting lastConnectionTimestamp passes null.
        /// </summary>
        INearbyDevice CreateNearbyDevice(IOpmDevice opmDevice, IDevice bleDevice, DateTimeOffset? lastConnectionTimestamp = default(DateTimeOffset?));
        IOpmDevice CreateOpmDevice(DeviceIdentity deviceIdentity);
        IOpmDevice CreateOpmDevice(IDevice bleDevice);
    }
}
