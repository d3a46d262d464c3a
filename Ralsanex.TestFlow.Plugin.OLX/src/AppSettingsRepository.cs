/*
 * Supplies app settings to the device API: the simulator switch is a settable flag that starts
 * off, and the simulator address comes from an environment variable, with a fixed default when it
 * is unset.
 */
using System;
using Ralsanex.Olx.DeviceApi;

namespace Ralsanex.TestFlow.Plugin.OLX
{
    internal class AppSettingsRepository : IAppSettingsRepository
    {
        public AppSettingsRepository()
        {
            IsDeviceSimulatorEnabled = false;
        }

        public bool IsDeviceSimulatorEnabled { get; set; }

        public string DeviceSimulatorBaseAddress => Environment.GetEnvironmentVariable("OX1_SIMULATOR_URL") ?? "http://ox1.simulator.example:8081";
    }
}
