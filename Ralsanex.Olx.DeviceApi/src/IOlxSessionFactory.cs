using System.Threading;
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Olx.DeviceApi
{
    /// <summary>
    /// Builds an IOlxSession from the device pair, the negotiated MTU and a cancellation token.
    /// </summary>
    internal interface IOlxSessionFactory
    {
        IOlxSession Create(IOlxDevice olxDevice, IDevice bleDevice, int mtuNegociated, CancellationToken cancellationToken);
    }
}
