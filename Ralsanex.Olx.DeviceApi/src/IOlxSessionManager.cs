/*
 * Holds the current session, opens one from a device pair and negotiated MTU, and closes it; the
 * manager is disposable.
 */
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.Olx.DeviceApi
{
    public interface IOlxSessionManager : IDisposable
    {
        IOlxSession CurrentSession { get; }

        void CloseSession();

        Task OpenSessionAsync(IOlxDevice device, IDevice bleDevice, int mtuNegociated, CancellationToken cancellationToken);
    }
}
