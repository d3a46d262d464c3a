/*
 * Reports whether the app runs on an emulator, and gives its cache directory.
 */
#define DEBUG

#pragma warning disable 1591

namespace Ralsanex.Olx.DeviceApi
{
    public interface IHostEnvironment
    {
        bool IsRunningOnEmulator { get; }

        string CacheFilesDirectory { get; }
    }
}
