/*
 * Declares device-side settings: setting the system clock for a time zone, and switching WLAN up
 * or down. It also covers starting a scan and listing scanned networks, reading the saved and
 * connected networks, connecting with a WifiConnRequest, and forgetting a network by its numeric
 * id.
 */
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.Olx.DeviceApi
{
    public interface IOlxDeviceSettingsService : IDisposable
    {
        Task SetSystemDateTimeAsync(TimeZoneInfo timeZone, CancellationToken cancellationToken);

        Task TurnWlanUpAsync();

        Task TurnWlanDownAsync();

        Task BeginWlanScanAsync();

        Task<List<WifiNetwork>> GetWlanScannedNetworksAsync(CancellationToken cancellationToken);

        Task<List<WifiEntry>> GetWlanSavedNetworksAsync(CancellationToken cancellationToken);

        Task<WifiNetwork> GetWlanConnectedNetworkAsync(CancellationToken cancellationToken);

        Task ConnectWlanNetworkAsync(WifiConnRequest request, CancellationToken cancellationToken);

        Task ForgetWlanNetworkAsync(int networkId);
    }
}
