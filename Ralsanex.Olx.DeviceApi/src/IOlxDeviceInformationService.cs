/*
 * Declares fetching device information, recording a last connection time and storing; instances
 * are disposable.
 */
#define DEBUG

#pragma warning disable 1591

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.Olx.DeviceApi
{
    public interface IOlxDeviceInformationService : IDisposable
    {
        Task GetDeviceInformationAsync(CancellationToken cancellationToken);

        void SetLastTimeConnection(DateTime dateTime);

        Task StoreAsync();
    }
}
