/*
 * Exposes device simulator settings: a settable enable flag and a read-only base address.
 */
namespace Ralsanex.Opm.BleDeviceApi
{
    public interface IAppSettingsRepository
    {
        bool IsDeviceSimulatorEnabled { get; set; }

        string DeviceSimulatorBaseAddress { get; }
    }
}
