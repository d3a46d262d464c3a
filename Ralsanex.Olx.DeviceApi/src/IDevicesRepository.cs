/*
 * Declares async persistence of DeviceInformation keyed by UUID string, plus fetching the last
 * connected device as an IOlxDevice.
 */
using System.Threading.Tasks;
using Ralsanex.Olx.Core;

namespace Ralsanex.Olx.DeviceApi
{
    public interface IDevicesRepository
    {
        Task SaveAsync(DeviceInformation deviceInfo);

        Task<DeviceInformation> GetByUuidAsync(string uuid);
        Task<IOlxDevice> GetLastConnectedOlxDeviceAsync();

        Task DeleteByUuidAsync(string uuid);
    }
}
