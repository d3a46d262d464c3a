/*
 * Builds the probe panel of the live view from an IProbeController. Each automatic function and
 * the brightness become a FipAutoCommand whose callback forwards the new value to the probe as a
 * CommandType option. Auto analysis instead only sets the controller's AutoAnalysis flag, which
 * decides whether a capture is analysed. BatteryViewModel rereads the level on every
 * ConnectionInfo change and shows 0 while disconnected. LiveVideoViewModel keeps the latest frame
 * raised by the probe's FrameReceived event.
 */
using System;
using Ralsanex.Fip.Models.Tests;
using Ralsanex.Fip.Models.WiFi;
using Ralsanex.Fip.ViewModels.Commands;
using Ralsanex.Fip.ViewModels.Controllers;
using Ralsanex.Fip.ViewModels.Models;
using Ralsanex.Mvvm;

namespace Ralsanex.Fip.ViewModels.ViewModels.LiveVideo
{
    /// <summary>
    /// The probe panel of the live video: the automatic functions, the brightness and the battery.
    /// </summary>
    public class ProbeViewModel : NotifierObject
    {
        public static readonly string PropertyDisplayProbeControls = nameof(DisplayProbeControls);
        public static readonly string PropertyAutoCenterCommand = nameof(AutoCenterCommand);
        public static readonly string PropertyAutoFocusCommands = nameof(AutoFocusCommands);
        public static readonly string PropertyAutoCaptureCommand = nameof(AutoCaptureCommand);
        public static readonly string PropertyAutoAnalysisCommand = nameof(AutoAnalysisCommand);
        public static readonly string PropertyBrightness = nameof(Brightness);
        public static readonly string PropertyBattery = nameof(Battery);

        private bool _displayProbeControls;

        public ProbeViewModel(IProbeController probeController, ConnectionInfo connectionInfo, LiveVideoViewModel liveVideo)
        {
            LiveVideo = liveVideo;
            // Auto center, focus and capture start as false in the panel. Each callback returns
            // whatever the probe's SetOption returns.
            AutoCenterCommand = new FipAutoCommand<bool>("Auto center", false, value => probeController.SetOption(CommandType.SetAutoCenter, value));
            AutoFocusCommands = new FipAutoCommand<bool>("Auto focus", false, value => probeController.SetOption(CommandType.SetAutoFocus, value));
            AutoCaptureCommand = new FipAutoCommand<bool>("Auto capture", false, value => probeController.SetOption(CommandType.SetAutoCapture, value));
            // Starts from the controller's current flag, and the callback returns true every time
            // because setting the flag cannot be refused.
            AutoAnalysisCommand = new FipAutoCommand<bool>("Auto analysis", probeController.AutoAnalysis, value =>
            {
                probeController.AutoAnalysis = value;
                return true;
            });
            // The panel starts brightness at 50, and the callback passes the int value as
            // SetBrightness.
            Brightness = new FipAutoCommand<int>("Brightness", 50, value => probeController.SetOption(CommandType.SetBrightness, value));
            // Shares the same controller and connection info, so the battery follows connects and
            // disconnects.
            Battery = new BatteryViewModel(probeController, connectionInfo);
        }

        public LiveVideoViewModel LiveVideo { get; private set; }

        public bool DisplayProbeControls
        {
            get { return _displayProbeControls; }
            set { ChangeProperty(PropertyDisplayProbeControls, value, ref _displayProbeControls); }
        }

        public FipAutoCommand<bool> AutoCenterCommand { get; private set; }

        public FipAutoCommand<bool> AutoFocusCommands { get; private set; }

        public FipAutoCommand<bool> AutoCaptureCommand { get; private set; }

        public FipAutoCommand<bool> AutoAnalysisCommand { get; private set; }

        public FipAutoCommand<int> Brightness { get; private set; }

        public BatteryViewModel Battery { get; private set; }
    }

    /// <summary>
    /// Battery level of the connected probe, read again each time the connection changes.
    /// </summary>
    public class BatteryViewModel : NotifierObject
    {
        public static readonly string PropertyLevel = nameof(Level);

        private readonly IProbeController _probeController;
        private readonly ConnectionInfo _connectionInfo;
        private int _level;

        public BatteryViewModel(IProbeController probeController, ConnectionInfo connectionInfo)
        {
            _probeController = probeController;
            _connectionInfo = connectionInfo;
            // Any property change on ConnectionInfo triggers a reread, not only a change of State.
            _connectionInfo.PropertyChanged += (sender, args) => Refresh();
            // Read once here, so the level is right before the first connection change.
            Refresh();
        }

        public int Level
        {
            get { return _level; }
            private set { ChangeProperty(PropertyLevel, value, ref _level); }
        }

        private void Refresh()
        {
            // Example: connected with the probe at 80 gives 80; disconnected gives 0 without
            // asking the probe.
            Level = _connectionInfo.IsConnected ? _probeController.BatteryLevel : 0;
        }
    }

    /// <summary>
    /// The last frame of the live video.
    /// </summary>
    public class LiveVideoViewModel : NotifierObject
    {
        public static readonly string PropertyLiveVideoImage = nameof(LiveVideoImage);

        private IAlnerixDrawable _liveVideoImage;

        public LiveVideoViewModel(IProbeController probeController)
        {
            // Each frame raised by the probe replaces the previous image.
            probeController.FrameReceived += (sender, frame) => LiveVideoImage = frame;
        }

        public IAlnerixDrawable LiveVideoImage
        {
            get { return _liveVideoImage; }
            private set { ChangeProperty(PropertyLiveVideoImage, value, ref _liveVideoImage); }
        }
    }

    /// <summary>
    /// Focus indication shown beside the fibre image.
    /// </summary>
    public class FocusViewModel : NotifierObject
    {
    }
}
