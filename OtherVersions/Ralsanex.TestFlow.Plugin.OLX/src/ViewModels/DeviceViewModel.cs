/*
 * Represents one discovered nearby device in a device list. It copies the device's id, name,
 * signal strength and last-connection time into bindable properties once, at construction, and
 * forwards connect requests to the connection service. The values are not refreshed afterwards, so
 * later changes on the nearby device object do not appear here.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    using Base;
    using Easy.MessageHub;
    using Ralsanex.Olx.DeviceApi;
    using Ralsanex.TestFlow.Plugin.OLX.Resources;
    using System;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class DeviceViewModel : BaseViewModel
    {
        #region Private Fields

        private readonly IDeviceConnectionService _deviceConnectionService;

        private readonly INearbyDevice _nearbyDevice;
        private string lastConnection;

        #endregion Private Fields

        #region Public Properties

        public string Id { get => Get<string>(); private set => Set(value); }

        public string Name { get => Get<string>(); private set => Set(value); }

        public int Rssi { get => Get<int>(); private set => Set(value); }

        public DateTime? LastConnectionTimestamp { get => Get<DateTime?>(); private set => Set(value); }

        public bool IsConnecting { get => Get<bool>(); private set => Set(value); }

        public string LastConnection
        {
            get
            {
                // Upper-cased on iOS and used as is on Android. On any other platform the field
                // keeps its earlier value, which starts as null.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    lastConnection = Resources.LastConnection.ToUpper();
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    lastConnection = Resources.LastConnection;
                }
                return lastConnection;
            }
        }
  
        public string OX1 => Resources.OX1.ToUpper();

        #endregion Public Properties

        #region Public Constructors

        public DeviceViewModel(IOlxSessionManager sessionManager, IMessageHub messageHub, IDeviceConnectionService deviceConnectionService, INearbyDevice nearbyDevice) : base(messageHub)
        {
            _deviceConnectionService = deviceConnectionService;
            _nearbyDevice = nearbyDevice;
           
            UpdateProperties();
        }

        #endregion Public Constructors

        #region Private Methods

        private void UpdateProperties()
        {
            Id = _nearbyDevice.Uuid;
            Name = _nearbyDevice.Name;
            Rssi = _nearbyDevice.Rssi;
            // Converts the stored offset timestamp to local time; a missing timestamp stays null.
            LastConnectionTimestamp = _nearbyDevice.LastConnectionTimestamp?.LocalDateTime;
            IsConnecting = false;
        }

        #endregion Private Methods

        #region Public Methods

        public async Task Connect()
        {
            // Raised before awaiting so the view can show progress while the connection attempt
            // runs.
            IsConnecting = true;
            await _deviceConnectionService.ConnectDeviceAsync(_nearbyDevice.Device);
        }

        #endregion Public Methods
    }
}
