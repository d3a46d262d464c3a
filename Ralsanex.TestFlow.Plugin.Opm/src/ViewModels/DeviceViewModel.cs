/*
 * Wraps one nearby meter as an entry in a device list. The constructor copies the device's id,
 * name, signal strength and last connection time once, and nothing shown here refreshes them
 * later. Connect sets IsConnecting and awaits the connection service. A failed
 * OpmDeviceConnectionCompleted event clears that flag, and a successful one leaves it set.
 */
using System;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.Opm.BleDeviceApi;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels
{
    public sealed class DeviceViewModel : BaseViewModel
    {
        private readonly IDeviceConnectionService deviceConnectionService;
        private readonly INearbyDevice nearbyDevice;

        /// <summary>
        /// Backing value for LastConnection, recomputed on each read.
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

        /// <summary>
        /// Example: if the resource text is "Last connection", iOS returns "LAST CONNECTION: " and
        /// Android returns "Last connection: ". On any other platform the field is never assigned,
        /// so the getter returns null.
        /// </summary>
        public string LastConnection
        {
            get
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    lastConnection = Resources.Resources.LastConnection.ToUpper() + ": ";
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    lastConnection = Resources.Resources.LastConnection + ": ";
                }
                return lastConnection;
            }
        }

        public DeviceViewModel(IMessageHub messageHub, IDeviceConnectionService deviceConnectionService, INearbyDevice nearbyDevice)
            : base(messageHub)
        {
            this.deviceConnectionService = deviceConnectionService;
            this.nearbyDevice = nearbyDevice;

            // The handler does not check which device the event refers to, so every list entry
            // reacts to every completion event.
            Subscribe<OpmDeviceConnectionCompleted>(OnDeviceConnectionCompleted);

            UpdateProperties();
        }

        private void OnDeviceConnectionCompleted(OpmDeviceConnectionCompleted obj)
        {
            // Only a failed connection resets the flag; on success the entry stays in its
            // connecting state.
            if (!obj.Connected)
            {
                IsConnecting = false;
            }
        }

        private void UpdateProperties()
        {
            Id = nearbyDevice.Uuid;
            Name = nearbyDevice.Name;
            Rssi = nearbyDevice.Rssi;
            // Converted from the offset time to local time; it stays null when the device has no
            // recorded connection.
            LastConnectionTimestamp = nearbyDevice.LastConnectionTimestamp?.LocalDateTime;
            IsConnecting = false;
        }

        public async Task Connect()
        {
            // Set before awaiting so the view can show progress during the attempt.
            IsConnecting = true;
            await deviceConnectionService.ConnectDeviceAsync(nearbyDevice.Device);
        }
    }
}
