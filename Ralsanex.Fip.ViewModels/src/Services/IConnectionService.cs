/*
 * Manages probe detection and connection over an IFipDevice, keeping ConnectionInfo and
 * SampleSubject in step. Detection and the detected list pass straight to the device. Connect
 * proceeds only from Disconnected with a probe given, runs the device connection on a worker, and
 * on success starts live video before marking the state Connected. A failed or throwing connect,
 * an explicit Disconnect and the device's ConnectionLost event all end in SetDisconnected, which
 * clears the probe and returns the sample to live video.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralsanex.Fip.Models.Fip;
using Ralsanex.Fip.ViewModels.Models;
using Ralsanex.Mvvm;

namespace Ralsanex.Fip.ViewModels.Services
{
    /// <summary>
    /// The connection operations the view models use, apart from the device itself.
    /// </summary>
    public interface IConnectionService
    {
        IList<FipDescriptor> DetectedFips { get; }

        event EventHandler DetectedFipsChanged;

        void StartDetection();

        void StopDetection();

        Task Connect(FipDescriptor fip);

        void Disconnect();
    }

    /// <summary>
    /// Connects the probe picked by the user: the connection state goes to Connecting, then to
    /// Connected with the live video started, or back to Disconnected when the probe does not answer.
    /// </summary>
    public class ConnectionService : IConnectionService
    {
        private readonly IFipDevice _device;
        private readonly ConnectionInfo _connectionInfo;
        private readonly SampleSubject _sampleSubject;

        public ConnectionService(IFipDevice device, ConnectionInfo connectionInfo, SampleSubject sampleSubject)
        {
            _device = device;
            _connectionInfo = connectionInfo;
            _sampleSubject = sampleSubject;
            // A lost link is handled like a user disconnect, but without calling the device's
            // Disconnect.
            _device.ConnectionLost += (sender, args) => SetDisconnected();
        }

        public IList<FipDescriptor> DetectedFips
        {
            get { return _device.DetectedFips; }
        }

        public event EventHandler DetectedFipsChanged
        {
            add { _device.DetectedFipsChanged += value; }
            remove { _device.DetectedFipsChanged -= value; }
        }

        public void StartDetection()
        {
            _device.StartDetection();
        }

        public void StopDetection()
        {
            _device.StopDetection();
        }

        public Task Connect(FipDescriptor fip)
        {
            // A null probe, or a request made while Connecting or Connected, returns at once.
            if (fip == null || _connectionInfo.State != ConnectionState.Disconnected)
                return Task.CompletedTask;

            _connectionInfo.Fip = fip;
            // Fip and Connecting are set on the caller's thread before the worker starts.
            _connectionInfo.State = ConnectionState.Connecting;

            return Task.Run(() =>
            {
                bool connected;
                try
                {
                    connected = _device.Connect(fip);
                }
                catch (Exception exception)
                {
                    Log.LogException(this, exception);
                    connected = false;
                }

                if (!connected)
                {
                    SetDisconnected();
                    return;
                }

                // ProbeController's Resume, fired by this sample change, still sees IsConnected
                // false here, so the explicit StartStream is what starts the stream before State
                // becomes Connected.
                _sampleSubject.State = SampleState.LiveVideo;
                _device.StartStream();
                _connectionInfo.State = ConnectionState.Connected;
            });
        }

        public void Disconnect()
        {
            _device.Disconnect();
            SetDisconnected();
        }

        private void SetDisconnected()
        {
            // The probe is cleared before State changes, so handlers of the Disconnected change
            // already see no probe.
            _connectionInfo.Fip = null;
            _sampleSubject.State = SampleState.LiveVideo;
            _connectionInfo.State = ConnectionState.Disconnected;
        }
    }
}
