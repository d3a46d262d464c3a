// Stand-in for the FIP probe (a USB/Wi-Fi fibre inspection microscope): a simulated probe that the
// detection lists, that connects, streams live frames and captures from the image files of its data
// folder (FIP_PROBE_DATA, by default the FipProbe folder beside this assembly). With auto capture on,
// it asks for a capture each time its image has stayed the same for SteadyFramesBeforeCapture frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ralsanex.Fip.Models.Fip;
using Ralsanex.Fip.Models.Tests;
using Ralsanex.Fip.Models.WiFi;
using Ralsanex.Fip.ViewModels.Services;

namespace Ralsanex.Fip.Simulation
{
    /// <summary>
    /// Once Connect succeeds, a timer ticks every FrameIntervalInMs and advances the shown frame
    /// whether or not streaming is on. StartStream only decides whether those ticks raise
    /// FrameReceived.
    /// </summary>
    public class SimulatedProbe : IFipDevice, IDisposable
    {
        public const string DataFolderVariable = "FIP_PROBE_DATA";
        public const int FrameIntervalInMs = 1000;
        /// <summary>
        /// Same-file ticks needed after the first before auto capture fires. With one image, the
        /// third tick asks for a capture, then every second tick after that, because the count
        /// restarts at zero.
        /// </summary>
        public const int SteadyFramesBeforeCapture = 2;

        /// <summary>
        /// Connect accepts only a descriptor equal to this one.
        /// </summary>
        private static readonly FipDescriptor Probe = new FipDescriptor("FIP simulated probe", "SIM-0001");

        /// <summary>
        /// Guards the connection, streaming, frame and option state shared by callers and the timer
        /// thread.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Nothing clears the options, so they survive Disconnect and later reconnects.
        /// </summary>
        private readonly Dictionary<CommandType, object> _options = new Dictionary<CommandType, object>();
        private List<FipDescriptor> _detectedFips = new List<FipDescriptor>();
        private Timer _streamTimer;
        private bool _connected;
        private bool _streaming;
        private int _frameIndex;
        private int _steadyFrames;
        private string _currentFrame;

        public SimulatedProbe()
        {
            // A non-empty environment variable wins; otherwise the FipProbe folder beside the
            // assembly is used.
            DataFolder = Environment.GetEnvironmentVariable(DataFolderVariable);
            if (string.IsNullOrEmpty(DataFolder))
                DataFolder = Path.Combine(Path.GetDirectoryName(typeof(SimulatedProbe).Assembly.Location), "FipProbe");
        }

        public string DataFolder { get; private set; }

        public IList<FipDescriptor> DetectedFips
        {
            get { return _detectedFips; }
        }

        public event EventHandler DetectedFipsChanged;

        public event EventHandler<IAlnerixDrawable> FrameReceived;

        public event EventHandler ConnectionLost;

        public event EventHandler CaptureRequested;

        public int BatteryLevel
        {
            get { return 85; }
        }

        /// <summary>
        /// The probe is found when its data folder holds at least one image.
        /// </summary>
        public void StartDetection()
        {
            // Reads the folder again on each call. The event fires only when the found list
            // differs from the stored one, so repeated calls with an unchanged folder stay silent.
            var found = GetImages().Any() ? new List<FipDescriptor> { Probe } : new List<FipDescriptor>();
            if (found.SequenceEqual(_detectedFips))
                return;

            // The list is replaced, not changed in place; DetectedFips returns the stored list
            // itself.
            _detectedFips = found;
            DetectedFipsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void StopDetection()
        {
        }

        public bool Connect(FipDescriptor fip)
        {
            Thread.Sleep(300);
            lock (_lock)
            {
                // Needs both the known descriptor and at least one PNG at this moment. The first
                // tick comes one interval after the timer is created.
                _connected = Probe.Equals(fip) && GetImages().Any();
                // The probe looks at the fibre from the connection on; the stream only sends what it sees.
                if (_connected && _streamTimer == null)
                    _streamTimer = new Timer(_ => SendFrame(), null, FrameIntervalInMs, FrameIntervalInMs);
                return _connected;
            }
        }

        public void Disconnect()
        {
            StopStream();
            lock (_lock)
            {
                // Disposing the timer stops further ticks; a new one is made on the next
                // successful Connect.
                _streamTimer?.Dispose();
                _streamTimer = null;
                _connected = false;
            }
        }

        public void StartStream()
        {
            lock (_lock)
            {
                // Does nothing when not connected or already streaming.
                if (!_connected || _streaming)
                    return;

                _streaming = true;
                // A due time of zero sends the first frame at once, then one every interval.
                _streamTimer?.Change(0, FrameIntervalInMs);
            }
        }

        public void StopStream()
        {
            lock (_lock)
            {
                _streaming = false;
            }
        }

        public bool SetOption(CommandType command, object value)
        {
            lock (_lock)
            {
                if (!_connected)
                    return false;

                // Brightness must be a boxed int from 0 to 100 inclusive, so 101 or the string
                // "50" is refused. Other commands are stored unchecked.
                if (command == CommandType.SetBrightness && (!(value is int brightness) || brightness < 0 || brightness > 100))
                    return false;

                _options[command] = value;
                return true;
            }
        }

        /// <summary>
        /// The capture is a copy of the frame on display, kept under the temporary folder.
        /// </summary>
        public string Capture()
        {
            string frame;
            lock (_lock)
            {
                if (!_connected)
                    throw new InvalidOperationException("The probe is not connected.");

                // Before the first tick no frame is current, so the first image in ordinal order
                // is used. First throws InvalidOperationException when the folder holds no PNG.
                frame = _currentFrame ?? GetImages().First();
            }

            var folder = Path.Combine(Path.GetTempPath(), "FipCaptures");
            Directory.CreateDirectory(folder);
            // A new GUID name keeps the source extension, so repeated captures of the same frame
            // never overwrite each other.
            var capture = Path.Combine(folder, Guid.NewGuid() + Path.GetExtension(frame));
            File.Copy(frame, capture);
            return capture;
        }

        public void Dispose()
        {
            Disconnect();
        }

        private void SendFrame()
        {
            string frame;
            bool streaming;
            bool captureAsked;
            lock (_lock)
            {
                // The folder is read on every tick. If it is emptied while connected, the
                // connection ends and ConnectionLost is raised once, since _connected is then
                // false.
                var images = GetImages().ToList();
                if (!_connected || images.Count == 0)
                {
                    if (_connected)
                    {
                        _connected = false;
                        ConnectionLost?.Invoke(this, EventArgs.Empty);
                    }

                    return;
                }

                // Frames cycle in ordinal order. With a.png and b.png the ticks show a, b, a, b,
                // so the image never counts as steady.
                frame = images[_frameIndex++ % images.Count];
                _steadyFrames = frame == _currentFrame ? _steadyFrames + 1 : 0;
                _currentFrame = frame;
                // Only a boxed true turns auto capture on. The count is reset so that the next
                // capture needs a fresh steady run.
                captureAsked = _options.TryGetValue(CommandType.SetAutoCapture, out var autoCapture) && autoCapture is true && _steadyFrames >= SteadyFramesBeforeCapture;
                if (captureAsked)
                    _steadyFrames = 0;
                streaming = _streaming;
            }

            // Events are raised after the lock is released, using values copied under it.
            if (streaming)
                FrameReceived?.Invoke(this, new Frame(frame));
            if (captureAsked)
                CaptureRequested?.Invoke(this, EventArgs.Empty);
        }

        private IEnumerable<string> GetImages()
        {
            if (!Directory.Exists(DataFolder))
                return Enumerable.Empty<string>();

            // Only PNG files are used, in ordinal order, so the frame sequence does not depend on
            // culture.
            return Directory.GetFiles(DataFolder, "*.png").OrderBy(file => file, StringComparer.Ordinal);
        }

        /// <summary>
        /// Hands the image's file path to the drawable consumer as its Reference.
        /// </summary>
        private class Frame : IAlnerixDrawable
        {
            public Frame(string filePath)
            {
                Reference = filePath;
            }

            public object Reference { get; private set; }
        }
    }
}
