/*
 * Declares connecting an IOpmDevice, cancelling a connection in progress, and disconnecting the
 * current session's device.
 */
using System.Threading.Tasks;

namespace Ralsanex.Opm.BleDeviceApi
{
    public interface IDeviceConnectionService
    {
        #region Methods

        void  CancelCurrentConnection();

        Task ConnectDeviceAsync(IOpmDevice device);

        Task DisconnectCurrentSessionDeviceAsync();
         
        #endregion
    }
}
