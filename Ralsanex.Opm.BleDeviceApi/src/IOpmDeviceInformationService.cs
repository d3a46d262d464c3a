/*
 * Reads device information over a session, caches it and removes it from the cache; disposable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.Opm.BleDeviceApi
{
    public interface IOpmDeviceInformationService : IDisposable
    {
        Task GetDeviceInformationAsync(CancellationToken cancellationToken);
        /// <summary>
        /// Takes a DateTime, while INearbyDevice exposes its last connection time as a
        /// DateTimeOffset.
        /// </summary>
        void SetLastTimeConnection(DateTime dateTime);
        Task StoreDeviceInfoToCacheAsync();
        Task DeleteDeviceInfoFromCacheAsync();
    }
}
