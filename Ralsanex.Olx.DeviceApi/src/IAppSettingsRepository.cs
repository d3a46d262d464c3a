/*
 * Holds the simulator on/off switch and the base address the simulator REST clients use.
 */
#define DEBUG

#pragma warning disable 1591

namespace Ralsanex.Olx.DeviceApi
{
    public interface IAppSettingsRepository
    {
        bool IsDeviceSimulatorEnabled { get; set; }
        string DeviceSimulatorBaseAddress { get; }
    }
}
