/*
 * Holds the current session; it opens a session asynchronously and closes it synchronously, and it
 * is disposable.
 */
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Opm.BleDeviceApi
{
    public interface IOpmSessionManager : System.IDisposable
    {
        IOpmSession CurrentSession { get; }
        void CloseSession();
        /// <summary>
        /// Takes the same device, BLE device, MTU and token as IOpmSessionFactory.Create.
        /// </summary>
        Task OpenSessionAsync(IOpmDevice device, IDevice bleDevice, int mtuNegotiated, CancellationToken cancellationToken);
    }
}
