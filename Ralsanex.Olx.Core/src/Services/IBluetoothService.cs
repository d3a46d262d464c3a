/*
 * Declares the Bluetooth contract. Four events tell subscribers about state, SPPM, pairing-request
 * and disconnect changes. Power is switched through awaitable requests, and read-only properties
 * report power status, the latest event, the pass key and the remote device.
 */
using Ralsanex.Olx.Core.Models;
using System;
using System.Threading.Tasks;

namespace Ralsanex.Olx.Core.Services
{
    public interface IBluetoothService
    {
        event EventHandler<BluetoothEventEventArgs> BluetoothEventChanged;
        event EventHandler<SppmEventEventArgs> SppmEventChanged;
        event EventHandler<BluetoothPairingRequestEventArgs> BluetoothPairingRequestEvent;
        event EventHandler RemoteDeviceDisconnected;

        void ForgetMe();

        Task RequestPowerONAsync();

        Task RequestPowerOFFAsync();

        bool IsPoweredON { get; }

        bool IsPoweringON { get; }

        bool IsPoweringOFF { get; }

        /// <summary>
        /// This is the only read-write property in the contract.
        /// </summary>
        bool IsListeningSppmEvent { get; set; }

        BluetoothEvent LatestBluetoothEvent { get; }

        string PassKey { get; }

        string RemoteDeviceAddress { get; }

        string RemoteDeviceName { get; }

        void Disconnect();
    }
}
