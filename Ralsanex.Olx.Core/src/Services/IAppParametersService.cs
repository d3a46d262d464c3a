/*
 * Declares the app's settings as get/set properties, plus three Task-returning setters for
 * thresholds and splitter stages that callers can await and force to save. Because it extends
 * INotifyPropertyChanged, consumers can subscribe to PropertyChanged. IAppStateService exposes
 * SpecializedTestEnabled, SelectedSpecializedTest, AutoWavelengthEnabled and AdvisorMode without
 * setters, so they can be changed only through this interface.
 */
using Ralsanex.Kernos;
using Ralsanex.Olm;
using Ralsanex.Olx.Core.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using Ralsanex.Kernos.Threshold;
using Ralsanex.Otdr.Threshold;

namespace Ralsanex.Olx.Core.Services
{
    /// <summary>
    /// Persisted app settings, with change notification for bound screens.
    /// </summary>
    public interface IAppParametersService : INotifyPropertyChanged
    {
        String CurrentUICulturesID { get; set; }

        Unit CurrentUnit { get; set; }

        Unit TestCablesEditionUnit { get; set; }

        bool TestFlowInUse { get; set; }

        TestFlowServerStage TestFlowServerStage { get; set; }
        /// <summary>
        /// Launch and receive cables each have three matching members: an Enabled flag, a Value and
        /// an EditionCustomValue.
        /// </summary>
        bool LaunchCableEnabled { get; set; }

        double LaunchCableValue { get; set; }

        double LaunchCableEditionCustomValue { get; set; }
        bool ReceiveCableEnabled { get; set; }
        double ReceiveCableValue { get; set; }
        double ReceiveCableEditionCustomValue { get; set; }

        bool GoToNextTestOnPass { get; set; }

        /// <summary>
        /// IAppStateService shows this flag and SelectedSpecializedTest as read-only, so screens
        /// that hold only the state service cannot change them.
        /// </summary>
        bool SpecializedTestEnabled { get; set; }

        SpecializedTest SelectedSpecializedTest { get; set; }

        int AutomaticalyGoToNextTestDelay { get; set; }

        int CurrentJobDbId { get; set; }

        bool AdvisorMode { get; set; }

        Int32 FileNameIncrementvalue { get; set; }
        bool WillEraseValue { get; set; }

        /// <summary>
        /// Can be assigned directly or through SetOlxThresholdsAsync. Only the async form returns a
        /// Task to await and takes forceSave.
        /// </summary>
        BasicThreshold OlxThresholds { get; set; }

        /// <summary>
        /// forceSave makes the write happen even when nothing seems to have changed.
        /// </summary>
        Task SetOlxThresholdsAsync(BasicThreshold thresholds, bool forceSave);

        Task SetPowerCheckerThresholdsAsync(BasicPMThresholdCollection thresholds, bool forceSave);

        bool ThresholdPowerMeter { get; set; }

        bool SourceModulation { get; set; }
        /// <summary>
        /// Unit attributes declare the unit of the stored number for conversion and display.
        /// </summary>
        [Unit(Unit.FREQUENCY)]
        Int32 SourceModulationValue { get; set; }

        /// <summary>
        /// Declares nanometres as the unit, as SelectedWavelengths does, while
        /// SourceModulationValue is declared in frequency units.
        /// </summary>
        [Unit(Unit.Nanometer)]
        double SourceWavelength { get; set; }

        bool SourceTimerToggle { get; set; }
        int SourceTimerMinute { get; set; }

        double PowerMeasurementWavelength { get; set; }

        bool PowerMeasurementUsePPM { get; set; }

        bool PowerMeasurementEnabled { get; set; }

        bool SoundEnabled { get; set; }

        int SleepTimer { get; set; }

        String NameOfLastOffJobMeasure { get; set; }

        /// <summary>
        /// The values are in nanometres.
        /// </summary>
        [Unit(Unit.Nanometer)]
        double[] SelectedWavelengths { get; set; }

        /// <summary>
        /// Has no setter, so callers can only read it and cannot store it through this interface.
        /// </summary>
        bool IsAnyOlxThresholdApplicable { get; }

        OtdrParametersCollection OtdrParameters { get; set; }

        bool WifiEnabled { get; set; }
        bool BluetoothEnabled { get; set; }


        String MirrorModeSubtitle { get; set; }
        bool visitedMirrorScreen { get; set; }

        bool PowerCheckerThresholdsAllWavelengths { get; set; }
        /// <summary>
        /// Settable directly or through SetPowerCheckerThresholdsAsync, which takes the same
        /// forceSave flag as the OLX threshold setter.
        /// </summary>
        BasicPMThresholdCollection PowerCheckerThresholds { get; set; }

        /// <summary>
        /// Maps a job id to its current test id; SetCurrentTestIds updates one entry.
        /// </summary>
        Dictionary<string, string> CurrentTestIds { get; set; }

        String CurrentConnectorTypeForConnectorCheck { get; set; }

        /// <summary>
        /// Await this before relying on persisted values.
        /// </summary>
        Task CurrentUpdateTask { get; }

        void SetCurrentTestIds(String jobId, String testId);

        Boolean SyncTimeZoneEnabled { get; set; }

        Boolean Is24hFormat { get; set; }

        /// <summary>
        /// Nullable, so callers must handle the case where no date is held.
        /// </summary>
        DateTime? LastConnectorCheckDate { get; set; }
        Boolean AutoWavelengthEnabled { get; set; }
        Boolean IsPowerCheckerPowerMode { get; set; }

        FirstBootState FirstBootState { get; set; }

        bool UnitTesting { get; set; }

        /// <summary>
        /// Write-only setting.
        /// </summary>
        bool SupportPPM { set; }
        bool MemoryTesting { get; set; }

        bool TestMeasurementsNameLoop { get; set; }
        bool IsBluetoothSppSupported { get; set; }
        bool IsOpticalDiagnosticOutputPass { get; set; }
        bool IsCumulatedLossShorterLinkAllowed { get; set; }
        double CumulatedLossDistance { get; set; }

        /// <summary>
        /// Has no setter, so callers cannot replace the list through this interface.
        /// </summary>
        CultureInfo[] SupportedUICultures { get; }

        /// <summary>
        /// Settable directly or through SetExpectedSplitterStagesAsync. Only the async form can be
        /// awaited and forced.
        /// </summary>
        LinkElementCollection ExpectedSplitterStages { get; set; }
        /// <summary>
        /// Same forceSave meaning as the threshold setters.
        /// </summary>
        Task SetExpectedSplitterStagesAsync(LinkElementCollection expectedSplitterStages, bool forceSave);
    }
}
