using System;
using System.Collections.Generic;
using Ralsanex.Fip.Models.Fip;
using Ralsanex.Fip.Models.Results;
using Ralsanex.Fip.Models.Tests;
using Ralsanex.Fip.Models.WiFi;

namespace Ralsanex.Fip.ViewModels.Services
{
    /// <summary>
    /// The probe: detection, connection, live frames, settings and captures.
    /// </summary>
    public interface IFipDevice
    {
        IList<FipDescriptor> DetectedFips { get; }

        event EventHandler DetectedFipsChanged;

        event EventHandler<IAlnerixDrawable> FrameReceived;

        event EventHandler ConnectionLost;

        /// <summary>
        /// The probe asks for a capture by itself (auto capture).
        /// </summary>
        event EventHandler CaptureRequested;

        int BatteryLevel { get; }

        void StartDetection();

        void StopDetection();

        bool Connect(FipDescriptor fip);

        void Disconnect();

        void StartStream();

        void StopStream();

        /// <summary>
        /// Sends one setting command; false when the probe refuses it.
        /// </summary>
        bool SetOption(CommandType command, object value);

        /// <summary>
        /// Takes a picture of the fibre end face and returns the file it was written to.
        /// </summary>
        string Capture();
    }

    /// <summary>
    /// The analysis of a captured end-face image.
    /// </summary>
    public interface IImageAnalysis
    {
        MeasureResult Analyse(string imagePath);
    }
}
