/*
 * Sends the current date and time to the device; disposable, so dispose it after use.
 */
using System;
using System.Threading.Tasks;

namespace Ralsanex.Opm.BleDeviceApi
{
    public interface IOpmCurrentTimeService : IDisposable
    {
        Task SyncCurrentDateTimeToPx1();
    }
}
