/*
 * Declares the contract for a disposable Wi-Fi controller: turning the radio up or down, starting
 * a scan and reading its results, connecting with a WifiConnRequest, forgetting a saved network by
 * id, and exposing a WifiStateChanged event with WlanStateEventArgs. Most network and state
 * properties have setters, so implementations and callers share them as mutable state.
 */
using Ralsanex.Olx.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

#pragma warning disable 1591

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public interface IWifiService : IDisposable
    {
        event EventHandler<WlanStateEventArgs> WifiStateChanged;
        int     MaxConnectionCheckCount { get; }
        /// <summary>
        /// Has a setter, unlike MaxConnectionCheckCount, so callers can change the count directly.
        /// </summary>
        int     ConnectionCheckCount { get; set; }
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
