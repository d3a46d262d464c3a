/*
 * Wraps the FIP capture button command with test-flow gates. The base capture runs only after the
 * enabled check, auto-capture dismissal, the DoNotExecute flag and the callback's ValidateCapture
 * have all let it through.
 */
using FipApp.TestFlow;
using Ralsanex.Fip.Models.Measures;
using Ralsanex.Fip.ViewModels.Commands;
using Ralsanex.Fip.ViewModels.Controllers;
using Ralsanex.Fip.ViewModels.Models;
using Ralsanex.Fip.ViewModels.ViewModels.LiveVideo;


namespace Alnerix.Plugin.Mobile.TestFlow
{
    class TestFlowCaptureCommand : FipCaptureButtonCommand
    {
        private readonly ITestFlowFipCallback _testFlowFipCallback;

        public TestFlowCaptureCommand(ConnectionInfo connectionInfo, CommandFactory commandFactory, IProbeController captureObserver, SampleSubject sampleSubject, ITestFlowFipCallback testFlowFipCallback) : base(connectionInfo, null, commandFactory, captureObserver, sampleSubject)
        {
            _testFlowFipCallback = testFlowFipCallback;
        }

        /// <summary>
        /// TestFlowGoToLastMeasurementCommand sets this flag for the duration of its own
        /// navigation.
        /// </summary>
        public bool DoNotExecute { get; set; }

        public override void Execute(object parameter)
        {
            // A non-null parameter must be a bool, because the cast throws on any other type; true
            // lets a disabled command still capture when CanCapture agrees.
            var ignoreState = false;
            if (parameter != null)
                ignoreState = (bool)parameter;

            if (!Enabled)
            {
                if (!ignoreState || !CanCapture())
                    return;
            }

            // Dismissal is checked before DoNotExecute, so it can still run while the flag is set.
            if (DismissAutoCapture(ignoreState))
                return;

            if (DoNotExecute)
                return;

            // A true result from ValidateCapture stops the capture at this point, and the base
            // command never runs.
            if (_testFlowFipCallback.ValidateCapture())
                return;

            base.Execute(parameter);
        }

    }
}
