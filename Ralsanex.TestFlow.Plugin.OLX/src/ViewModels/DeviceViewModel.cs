/*
 * Represents one nearby BLE device as an entry in a device list. The constructor copies the
 * device's identifier, name, signal strength and last connection time into bindable properties,
 * and Connect hands the underlying device to the connection service. These values are a snapshot:
 * the properties are set only in UpdateProperties, which only the constructor calls.
 */
using System;
using System.Threading.Tasks;
using Easy.MessageHub;
using Xamarin.Forms;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Ralsanex.TestFlow.Plugin.OLX.Services;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class DeviceViewModel : BaseViewModel
    {
        private readonly IDeviceConnectionService _deviceConnectionService;
        private readonly INearbyDevice _nearbyDevice;
        /// <summary>
        /// Cache for the LastConnection label, refreshed on each read on iOS and Android.
        /// </summary>
        private string lastConnection;
        public string Id
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string Name
        {
            get => Get<string>();
            private set => Set(value);
        }

        public int Rssi
        {
            get => Get<int>();
            private set => Set(value);
        }

        public DateTime? LastConnectionTimestamp
        {
            get => Get<DateTime?>();
            private set => Set(value);
        }

        public bool IsConnecting
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public string LastConnection
        {
            get
            {
                // On iOS the label is uppercased and on Android it is used as is; on any other
                // platform the cached value is returned, which stays null if it was never set.
                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                {
                    lastConnection = Resources.Resources.LastConnection.ToUpper();
                }
                else if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                {
                    lastConnection = Resources.Resources.LastConnection;
                }
                return lastConnection;
            }
        }

        public string OX1 => Resources.Resources.OX1.ToUpper();

        public DeviceViewModel(IOlxSessionManager sessionManager,
                               IMessageHub messageHub,
                               IDeviceConnectionService deviceConnectionService,
                               INearbyDevice nearbyDevice)
            : base(messageHub)
        {
            _deviceConnectionService = deviceConnectionService;
            _nearbyDevice = nearbyDevice;
            
            UpdateProperties();
        }


        private void UpdateProperties()
        {
            Id = _nearbyDevice.Uuid;
            Name = _nearbyDevice.Name;
            Rssi = _nearbyDevice.Rssi;
            // The timestamp is converted to local time through LocalDateTime; a missing timestamp
            // stays null.
            LastConnectionTimestamp = _nearbyDevice.LastConnectionTimestamp?.LocalDateTime;
            IsConnecting = false;
        }

        public async Task Connect()
        {
            // Set before awaiting the connection so the UI can show progress; only the constructor
            // resets it to false.
            IsConnecting = true;

            await _deviceConnectionService.ConnectDeviceAsync(_nearbyDevice.Device);
        }
    }
}
