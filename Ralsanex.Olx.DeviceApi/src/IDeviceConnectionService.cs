/*
 * Declares connecting an IOlxDevice, cancelling the current connection and disconnecting the
 * current session's device.
 */
using System.Threading.Tasks;
using Ralsanex.Olx.Core;

namespace Ralsanex.Olx.DeviceApi
{
    public interface IDeviceConnectionService
    {
        void CancelCurrentConnection();
        Task ConnectDeviceAsync(IOlxDevice device);
        Task DisconnectCurrentSessionDeviceAsync();
    }
}
