/*
 * Wi-Fi contract. WlanStateChanged reports state changes, and SaveEventHandler and
 * ClearEventHandlers manage subscribers alongside a previousHandler event. Synchronous Boolean
 * calls scan, connect and forget networks, while TurnUpAsync and TurnDownAsync switch Wi-Fi on and
 * off.
 */
using Ralsanex.Olx.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ralsanex.Olx.Core.Services
{
    public interface IWifiService
    {
        event EventHandler<WlanStateEventArgs> WlanStateChanged;
        event EventHandler<WlanStateEventArgs> previousHandler;

        WlanState State { get; }
        /// <summary>
        /// Follows the Try pattern: the Boolean result is paired with the out ipAddress.
        /// </summary>
        Boolean TryGetIpAddress(out string ipAddress);

        void ClearEventHandlers();
        void SaveEventHandler();

        WlanState PreviousState
        {
            get;
            set;
        }
        Int32 LastConnectCode { get; }

        Boolean IsUp();
        Task TurnUpAsync();
        Task TurnDownAsync();
        Boolean IsTurningON { get; }
        Boolean IsTurningOFF { get; }

        void SetAutoScan(Int32 intervalMs);
        Boolean BeginScan();

        List<WifiNetwork> GetScannedNetworks();
        List<WifiEntry> GetSavedNetworks();
        WifiNetwork GetConnectedNetwork();

        Boolean ConnectNetwork(WifiConnRequest request);
        Boolean ForgetNetwork(Int32 networkId);
        void ForgetAllNetworks();
    }
}
