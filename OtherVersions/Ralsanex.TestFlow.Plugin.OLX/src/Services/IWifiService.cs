/*
 * Controls the device's Wi-Fi: turning it up and down, scanning, connecting, forgetting saved
 * networks and reading the connected network. It keeps separate state for the connected,
 * requested, selected and to-be-forgotten networks and raises WifiStateChanged with WLAN state
 * arguments. Implementations are disposable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralsanex.Olx.Core.Models;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public interface IWifiService : IDisposable
    {
        event EventHandler<WlanStateEventArgs> WifiStateChanged;

        /// <summary>
        /// The maximum is read-only, while ConnectionCheckCount can be set by callers.
        /// </summary>
        int MaxConnectionCheckCount { get; }

        int ConnectionCheckCount { get; set; }

        WlanState WifiState { get; set; }

        WifiNetwork ConnectedNetwork { get; set; }

        WifiNetwork RequestedNetwork { get; set; }

        WifiNetwork SelectedWifiNetwork { get; set; }

        WifiNetwork NetworkToForget { get; set; }

        string ConnectedWifiName { get; set; }

        bool IsWifiUp();

        Task TurnWifiUpAsync();

        Task TurnWifiDownAsync();

        Task BeginWifiScanAsync();

        Task ForgetSavedWifiAsync(int netId);

        Task ConnectToWifiAsync(WifiConnRequest connReq);

        Task<List<WifiNetwork>> GetScannedNetworksAsync();

        Task<WifiNetwork> GetConnectedNetworkAsync();

        void UpdateConnectedWifiName();
    }
}
