/*
 * Creates the four session services (information, settings, state and commands) from the
 * IOlxSession passed in, matching the service properties that IOlxSession exposes.
 */
using Ralsanex.Olx.Core;
using Plugin.BLE.Abstractions;

namespace Ralsanex.Olx.DeviceApi
{
    internal interface IOlxDeviceServiceFactory
    {
        IOlxDeviceInformationService CreateDeviceInformationService(IOlxSession session);

        IOlxDeviceSettingsService CreateDeviceSettingsService(IOlxSession session);

        IOlxDeviceStateService CreateDeviceStateService(IOlxSession session);

        IOlxDeviceCommandService CreateDeviceCommandService(IOlxSession session);
    }
}
