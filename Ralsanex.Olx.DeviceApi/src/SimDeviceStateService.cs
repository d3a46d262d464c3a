/*
 * Simulates the device state service by polling the REST client once a second while notifications
 * are on. ForgetMe is notify-only and WlanState is readable and notifying; each notify delegate
 * loops until its token is cancelled and publishes through the characteristic's Value setter. A
 * null or empty poll result publishes an empty array and ends the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ralsanex.Olx.Core.Extentions;
using Ralsanex.Olx.Core.Models;
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Olx.DeviceApi
{
    internal class SimDeviceStateService : SimDeviceServiceBase, IService
    {
        #region Members

        /// <summary>
        /// Starts at the enum's default, so a first poll that decodes to that default is not
        /// published.
        /// </summary>
        WlanState lastWlanState;

        #endregion

        #region ctor

        public SimDeviceStateService(SimBleDevice bleDevice, SimRestDeviceClient restClient)
            : base(bleDevice, restClient)
        { }

        #endregion

        #region IService

        public Guid Id => Core.GattUuids.DeviceStateService;

        public string Name => "Device State Service";

        #endregion

        protected override void Init()
        {
            _chars.Add(new SimCharacteristic(Core.GattUuids.ForgetMe, "ForgetMe", null, this,
                null, null, OnForgetMeNotify));

            _chars.Add(new SimCharacteristic(Core.GattUuids.WlanState, "WlanState", null, this,
                OnReadWlanState, null, OnWlanStateNotify));
        }

        #region On Delegates

        async Task OnForgetMeNotify(CancellationToken cancelToken, SimCharacteristic chr)
        {
            while (!cancelToken.IsCancellationRequested)
            {
                var data = await _restClient.GetForgetMeStateAsync();
                // An empty array is published so subscribers see the failure, and the loop stops
                // until updates are restarted.
                if (data == null || data.Length < 1)
                {
                    chr.Value = new byte[0];
                    break;
                }

                // Only a first byte of 1 is published; any other value is polled again without
                // notifying.
                if (data[0] == 1)
                    chr.Value = data;

                // The delay takes no token, so the loop notices cancellation only after the
                // current delay ends.
                await Task.Delay(1000);
            }
        }

        async Task<byte[]> OnReadWlanState()
        {
            return await _restClient.GetWlanStateAsync();
        }

        async Task OnWlanStateNotify(CancellationToken cancelToken, SimCharacteristic chr)
        {
            while (!cancelToken.IsCancellationRequested)
            {
                var data = await _restClient.GetWlanStateAsync();

                if (data == null || data.Length < 1)
                {
                    chr.Value = new byte[0];
                    break;
                }

                var newState = data.ToWlanState();
                // Publishes only on change: polls decoding to states A, A, B publish A and then B,
                // provided A is not the default.
                if (newState != lastWlanState)
                {
                    lastWlanState = newState;
                    chr.Value = data;
                }

                await Task.Delay(1000);
            }
        }

        #endregion
    }
}
