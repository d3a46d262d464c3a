/*
 * Drives the optical module: InitializeModule takes an address, StartAcquisition takes an
 * OlmMeasurement config and returns a bool, and subscribers follow the run through
 * AcquisitionStarted, AcquisitionReady and AcquisitionCompleted, while ProgressPercentage and
 * AcquisitionProgress can be polled. Power meter mode and the source each have their own Start and
 * Stop pair, and simulation members supply link names and data for the next simulated acquisition.
 * LastAsyncError exposes an Exception from asynchronous work, and PropertyChanged lets callers
 * observe read-only state such as temperatures and ModuleState.
 */
using Ralsanex.Olm;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Otdr.PowerValue;
using Ralsanex.Otdr.Value;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Ralsanex.Olx.Core.Services
{
    public interface IInstrumentService : INotifyPropertyChanged
    {
        // Pour savoir si le module fonctionne
        event EventHandler AcquisitionStarted;
        event EventHandler<AcquisitionEventArgs> AcquisitionReady;
        event EventHandler<AcquisitionEventArgs> AcquisitionCompleted;

        // Gestion du module
        void InitializeModule(string address);

        ModuleState ModuleState { get; }

        string ModuleName { get; }

        string CalibrationDate { get; }

        double[] Wavelengths { get; }

        double[] FilteredWavelengths { get; }

        int ProgressPercentage { get; }

        // optical simulation
        string SimulatedLink { get; set; }

        string SimulatedLinkExpanded { get; }

        string[] SimulationLinks { get; }

        int SimulatedDetectPon { get; set; }

        // Otdr acquisition management
        bool StartAcquisition(OlmMeasurement measurementConfig);

        void StopAcquisition();

        // Source management (pour otdr ;)
        double SourceWavelength { get; set; }

        int SourceModulationValue { get; set; }

        bool SourceModeEnabled { get; }

        // Power management
        Photocurrent ReadPowerValue();

        // Power meter management
        void StartPowerMeterMode();

        void StopPowerMeterMode();

        bool StartSource();

        void StopSource();

        /// <summary>
        /// powerMeterMode, wavelength and usePPM must all be supplied, and the result is a
        /// collection rather than the single reading that ReadPowerValue returns.
        /// </summary>
        OpmResultCollection ReadPowerMeterResults(bool powerMeterMode, Wavelength wavelength, bool usePPM);

        Photocurrent PowerValue { get; }
        
        Frequency PowerMeterTone { get; }

        double ModuleTemperature { get; }

        double ApdTemperature { get; }

        double ZynqTemperature { get; }

        Exception LastAsyncError { get; }

        void PushDataToUseForNextSimulatedAcquisition(OlmMeasurement measure);

        void EnableEnergySaver();

        void DisableEnergySaver();

        Task<SelfTestConnectorLossReport> DoSelfTestConnectorLoss();

        string DefaultOtdrConnectorType { get; }

        SelfTestConnectorLossReport SelfTestConnectorLossReport { get; }

        bool IsPro { get; }

        bool PowerMeterPonSupported { get; }

        /// <summary>
        /// Nullable int, so null is a value distinct from any thermal state number.
        /// </summary>
        int? ForcedThermalState { get; set; }

        AcquisitionProgress AcquisitionProgress { get; }
    }
}
