/*
 * Drives one capture of the probe for the test currently being modified and keeps the shared
 * sample state in step with it. CanCapture allows a capture only with a live connection, a sample
 * in LiveVideo or Measure, and a current test. Capture sets the state to Capturing on the calling
 * thread and runs the rest on a worker. RunCapture clears the test's earlier result, stops the
 * stream, captures, analyses when AutoAnalysis is on, saves when the test yields a file name, and
 * leaves the sample in Measure. Any change of the shared SampleSubject calls Resume, so the stream
 * restarts whenever the state returns to LiveVideo.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ralsanex.Fip.Models.Measures;
using Ralsanex.Fip.Models.Results;
using Ralsanex.Fip.Models.Tests;
using Ralsanex.Fip.Models.WiFi;
using Ralsanex.Fip.ViewModels.Models;
using Ralsanex.Fip.ViewModels.Services;
using Ralsanex.Mvvm;

namespace Ralsanex.Fip.ViewModels.Controllers
{
    /// <summary>
    /// The probe operations the view models use; BatteryLevel and FrameReceived pass straight
    /// through to the device.
    /// </summary>
    public interface IProbeController
    {
        event EventHandler<IAlnerixDrawable> FrameReceived;

        bool AutoAnalysis { get; set; }

        int BatteryLevel { get; }

        bool CanCapture();

        Task Capture();

        bool SetOption(CommandType command, object value);

        void Resume();

        void Pause();
    }

    /// <summary>
    /// Runs a capture on the connected probe: capture, analysis (when auto analysis is on) and save
    /// of the current test into the file its test names, moving the sample through each step.
    /// </summary>
    public class ProbeController : IProbeController
    {
        private readonly IFipDevice _device;
        private readonly IImageAnalysis _analysis;
        private readonly ConnectionInfo _connectionInfo;
        private readonly SampleSubject _sampleSubject;
        private readonly TestsSubject _testsSubject;

        public ProbeController(IFipDevice device, IImageAnalysis analysis, ConnectionInfo connectionInfo, SampleSubject sampleSubject, TestsSubject testsSubject)
        {
            _device = device;
            _analysis = analysis;
            _connectionInfo = connectionInfo;
            _sampleSubject = sampleSubject;
            _testsSubject = testsSubject;
            AutoAnalysis = true;
            // Every property change of the sample calls Resume, whatever the new value. Resume
            // only starts the stream when connected and back in LiveVideo, so Capturing,
            // Analysing, Saving and Measure leave it stopped.
            _sampleSubject.PropertyChanged += (sender, args) => Resume();
        }

        /// <summary>
        /// Handlers are attached to the device's own event, so frames reach subscribers without
        /// passing through this class.
        /// </summary>
        public event EventHandler<IAlnerixDrawable> FrameReceived
        {
            add { _device.FrameReceived += value; }
            remove { _device.FrameReceived -= value; }
        }

        public bool AutoAnalysis { get; set; }

        public int BatteryLevel
        {
            get { return _device.BatteryLevel; }
        }

        /// <summary>
        /// A current test is also needed, because Capture works on it.
        /// </summary>
        public bool CanCapture()
        {
            // A capture starts from the live video or from the measure on display, never while
            // another one runs.
            return _connectionInfo.IsConnected && (_sampleSubject.State == SampleState.LiveVideo || _sampleSubject.State == SampleState.Measure) && _testsSubject.CurrentModification != null;
        }

        public bool SetOption(CommandType command, object value)
        {
            return _device.SetOption(command, value);
        }

        public void Resume()
        {
            if (_connectionInfo.IsConnected && _sampleSubject.State == SampleState.LiveVideo)
                _device.StartStream();
        }

        public void Pause()
        {
            if (_connectionInfo.IsConnected)
                _device.StopStream();
        }

        public Task Capture()
        {
            // Returns a finished task instead of throwing when a capture is not allowed, so
            // callers can await it either way.
            if (!CanCapture())
                return Task.CompletedTask;

            // The test is read before the worker starts, so a later SetTest on the subject does
            // not redirect a capture already under way.
            var test = _testsSubject.CurrentModification;
            // Setting Capturing here, before Task.Run, makes CanCapture false at once, so a second
            // call made before the worker starts returns without capturing.
            _sampleSubject.State = SampleState.Capturing;

            return Task.Run(() =>
            {
                try
                {
                    RunCapture(test);
                }
                catch (Exception exception)
                {
                    // On any failure SaveInProgress is cleared, in case the save step threw. The
                    // sample then goes back to LiveVideo and the stream restarts; the test keeps
                    // whatever states RunCapture had already set.
                    Log.LogException(this, exception);
                    test.SaveInProgress = false;
                    _sampleSubject.State = SampleState.LiveVideo;
                    _device.StartStream();
                }
            });
        }

        private void RunCapture(FipTest test)
        {
            // A new capture replaces the result the test had, also one loaded from its file.
            (test as TestFlowTest)?.ConfirmRedo(true);
            // Clearing these first means that a failure later in this method leaves the test
            // without any of the three states rather than with stale ones.
            test.ClearState(FipTestState.Captured | FipTestState.Analysed | FipTestState.Saved);
            test.Result = Verdict.NoVerdict;
            test.MeasureResult = null;

            // The stream stays stopped for the rest of the run, because none of the later state
            // changes is LiveVideo.
            _device.StopStream();
            test.ImagePath = _device.Capture();
            // Only a test with an identification gets the capture time, in UTC.
            if (test.Identification != null)
                test.Identification.DateField.DateTime = DateTime.UtcNow;
            test.SetState(FipTestState.Captured);

            // With auto analysis off, the test stays only Captured and keeps the NoVerdict set
            // above.
            if (AutoAnalysis)
            {
                _sampleSubject.State = SampleState.Analysing;
                test.MeasureResult = _analysis.Analyse(test.ImagePath);
                test.Result = GetVerdict(test.MeasureResult);
                test.SetState(FipTestState.Analysed);
            }

            _sampleSubject.State = SampleState.Saving;
            test.SaveInProgress = true;
            // Only a TestFlowTest supplies a file name. For any other test the path is null and
            // the save is skipped, though the state still passes through Saving.
            test.SaveFilePath = (test as TestFlowTest)?.GetResultFileName();
            if (!string.IsNullOrEmpty(test.SaveFilePath))
            {
                MeasureFile.Save(test, test.SaveFilePath);
                test.SetState(FipTestState.Saved);
            }

            _sampleSubject.State = SampleState.Measure;
            test.SaveInProgress = false;
        }

        /// <summary>
        /// Pass when every zone passes every criterion; an analysis that failed gives no verdict
        /// either way.
        /// </summary>
        public static Verdict GetVerdict(MeasureResult result)
        {
            // Example: a null result, or one with AnalysisError set, gives Inconclusive, never
            // Fail.
            if (result == null || result.AnalysisError)
                return Verdict.Inconclusive;

            // Scratches and defects of all zones form one sequence. All is true on an empty
            // sequence, so a result with no zones or no imperfections gives Pass.
            var imperfections = result.Zones.SelectMany(zone => zone.Scratches.Concat(zone.Defects));
            return imperfections.All(imperfection => imperfection.Pass) ? Verdict.Pass : Verdict.Fail;
        }
    }
}
