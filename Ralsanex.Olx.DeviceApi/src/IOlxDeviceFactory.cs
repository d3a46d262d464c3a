/*
 * Builds IOlxDevice instances from a stored DeviceIdentity or a scanned IDevice, and pairs one
 * with its IDevice as an INearbyDevice.
 */
using System;
using Ralsanex.Olx.Core;
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Olx.DeviceApi
{
    internal interface IOlxDeviceFactory
    {
        INearbyDevice CreateNearbyDevice(IOlxDevice olxDevice, IDevice bleDevice, DateTimeOffset? lastConnectionTimestamp = null);
        IOlxDevice CreateOlxDevice(DeviceIdentity deviceIdentity);
        IOlxDevice CreateOlxDevice(IDevice bleDevice);
    }
}
