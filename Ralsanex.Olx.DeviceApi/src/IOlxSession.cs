/*
 * Represents one device connection: stored information, IOlxDevice, Plugin.BLE IDevice and MTU,
 * plus the four device services. It is disposable and implements IAsyncInitialization.
 */
using System;
using Plugin.BLE.Abstractions.Contracts;
using Ralsanex.Olx.Core;

namespace Ralsanex.Olx.DeviceApi
{
    public interface IOlxSession : IDisposable, IAsyncInitialization
    {
        DeviceInformation DeviceInformation { get; }
        IOlxDevice OlxDevice { get; }
        IDevice BleDevice { get; }
        int Mtu { get; }

        IOlxDeviceInformationService DeviceInformationService { get; }
        IOlxDeviceStateService DeviceStateService { get; }
        IOlxDeviceSettingsService DeviceSettingsService { get; }
        IOlxDeviceCommandService DeviceCommandService { get; }
    }
}
