/*
 * Drives the capture button from two sources: it listens to the connection info and the sample
 * subject and recomputes Enabled on any property change of either, enabling the button only when
 * connected and in live video. Execute hands the capture to the probe controller without checking
 * Enabled itself, CanCapture defers to the controller, and DismissAutoCapture tells the caller
 * whether to drop a capture the probe started.
 */
using System.ComponentModel;
using Ralsanex.Fip.Models.UserMessages;
using Ralsanex.Fip.ViewModels.Controllers;
using Ralsanex.Fip.ViewModels.Models;

namespace Ralsanex.Fip.ViewModels.Commands
{
    /// <summary>
    /// The capture button: enabled while the probe shows live video, it captures the current test.
    /// </summary>
    public class FipCaptureButtonCommand : ValidStateCommand
    {
        private readonly ConnectionInfo _connectionInfo;
        private readonly IUserMessageHandler _userMessageHandler;
        private readonly CommandFactory _commandFactory;
        private readonly IProbeController _probeController;
        private readonly SampleSubject _sampleSubject;

        public FipCaptureButtonCommand(ConnectionInfo connectionInfo, IUserMessageHandler userMessageHandler, CommandFactory commandFactory, IProbeController probeController, SampleSubject sampleSubject)
        {
            _connectionInfo = connectionInfo;
            _userMessageHandler = userMessageHandler;
            _commandFactory = commandFactory;
            _probeController = probeController;
            _sampleSubject = sampleSubject;
            Text = "Capture";

            _connectionInfo.PropertyChanged += OnStateChanged;
            _sampleSubject.PropertyChanged += OnStateChanged;
            // Computes Enabled once here, since no change event has fired yet.
            RefreshEnabled();
        }

        public bool CanCapture()
        {
            return _probeController.CanCapture();
        }

        /// <summary>
        /// A capture asked by the probe itself (ignoreState) is dropped while a capture runs.
        /// </summary>
        public bool DismissAutoCapture(bool ignoreState)
        {
            // Example: with ignoreState true and the sample in Saving the result is true; with
            // ignoreState false it is false in every state, and LiveVideo never leads to a
            // dismissal.
            return ignoreState && (_sampleSubject.State == SampleState.Capturing || _sampleSubject.State == SampleState.Analysing || _sampleSubject.State == SampleState.Saving);
        }

        public override void Execute(object parameter)
        {
            _probeController.Capture();
        }

        private void OnStateChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshEnabled();
        }

        private void RefreshEnabled()
        {
            // Any property change of either source lands here, not only changes of IsConnected or
            // State.
            Enabled = _connectionInfo.IsConnected && _sampleSubject.State == SampleState.LiveVideo;
        }
    }
}
