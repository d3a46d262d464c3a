/*
 * Reports whether location is enabled and whether this Android version needs it for Bluetooth Low
 * Energy.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public interface ILocationService
    {
        bool IsLocationEnabled { get; }

        bool IsAndroidVersionRequireLocationOnToUseBluetoothLowEnergy { get; }
    }
}
