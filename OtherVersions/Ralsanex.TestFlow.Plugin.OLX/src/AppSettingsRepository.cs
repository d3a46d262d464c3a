/*
 * Supplies fixed settings to the device layer: the simulator flag starts false and the simulator
 * base address is a constant.
 */
using Ralsanex.Olx.DeviceApi;

namespace Ralsanex.TestFlow.Plugin.OLX
{
    class AppSettingsRepository : IAppSettingsRepository
    {
        public AppSettingsRepository()
        {
            IsDeviceSimulatorEnabled = false;
        }

        public bool IsDeviceSimulatorEnabled { get; set; }
        public string DeviceSimulatorBaseAddress => "http://ox1.sim.devicecloud.example:8081";
    }
}
