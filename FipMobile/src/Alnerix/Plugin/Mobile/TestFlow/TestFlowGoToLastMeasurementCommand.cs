/*
 * Navigates to the last measurement only when the test flow is not in a transaction, and
 * suppresses the shared capture command while that navigation runs.
 */
using FipApp.TestFlow;
using Ralsanex.Fip.ViewModels;
using Ralsanex.Fip.ViewModels.Commands;
using Ralsanex.Fip.ViewModels.Models;
using Ralsanex.Fip.ViewModels.Services;
using Xamarin.Forms;

namespace Alnerix.Plugin.Mobile.TestFlow
{
    class TestFlowGoToLastMeasurementCommand : GoToLastMeasurementCommand
    {
        private readonly TestFlowCaptureCommand _captureCommand;
        private readonly ITestFlowFipCallback _testFlowFipCallback;

        public TestFlowGoToLastMeasurementCommand(TestsBinder testsBinder, IConnectionService connectionService, TestFlowCaptureCommand captureCommand, ITestFlowFipCallback testFlowFipCallback) : base(testsBinder, connectionService)
        {
            _captureCommand = captureCommand;
            _testFlowFipCallback = testFlowFipCallback;
        }

        protected override void Execute()
        {
            //do not execute while in a transaction
            if (_testFlowFipCallback.IsInTransaction())
                return;

            //prevent the capture command from executing
            _captureCommand.DoNotExecute = true;
            // The flag covers only the synchronous span of base.Execute. Because
            // TestFlowCaptureCommand checks DoNotExecute after DismissAutoCapture, auto-capture
            // dismissal can still happen during this navigation.
            base.Execute();
            _captureCommand.DoNotExecute = false;
        }
    }
}
