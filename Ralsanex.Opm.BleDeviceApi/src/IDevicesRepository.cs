/*
 * Declares async storage and removal of device information by UUID, plus lookup of the last
 * connected OPM device.
 */
using System.Threading.Tasks;

namespace Ralsanex.Opm.BleDeviceApi
{
    public interface IDevicesRepository
    {
        Task SaveAsync(DeviceInformation deviceInfo);
        Task<DeviceInformation> GetByUuidAsync(string uuid);
        Task<IOpmDevice> GetLastConnectedOpmDeviceAsync();
        Task DeleteByUuidAsync(string uuid);
    }
}
