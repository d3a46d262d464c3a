/*
 * Declares reading the WLAN state, the ForgetMeRequested and WlanStateChanged events, and
 * registering or unregistering a notify callback.
 */
using System;
using System.Threading.Tasks;
using Ralsanex.Olx.Core.Models;

namespace Ralsanex.Olx.DeviceApi
{
    public interface IOlxDeviceStateService : IDisposable
    {
        event EventHandler ForgetMeRequested;
        event EventHandler<WlanStateEventArgs> WlanStateChanged;

        Task<WlanState> GetWlanStateAsync();

        Task RegisterNotifyCallbackAsync();

        Task UnregisterNotifyCallbackAsync();
    }
}
