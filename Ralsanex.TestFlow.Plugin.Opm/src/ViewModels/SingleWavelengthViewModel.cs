/*
 * Turns the current off-job result into display strings and verdicts for a single-wavelength
 * screen. UpdateResults runs at construction and on each measure-updated message. It resets most
 * bound fields, then fills in thresholds, the main reading, the min/max readings, modulation and
 * the reference, taking all of them from the first measurement only. A setting message for
 * CurrentPowerUnit re-runs only the reading and min/max steps, because thresholds and the
 * reference always use the log text. Both paths run on the UI thread and reread the power unit
 * from application properties. Both also swallow any exception, which leaves in place whatever
 * fields were already set.
 */
using System;
using System.Linq;
using Easy.MessageHub;
using Ralsanex.Kernos;
using System.Runtime.CompilerServices;
using Ralsanex.Mvvm;
using Ralsanex.Opm.Core;
using Ralsanex.TestFlow.Plugin.Opm.Events;
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels
{
    using Resources = Ralsanex.TestFlow.Plugin.Opm.Resources.Resources;
    using Unit = Ralsanex.Kernos.Unit;

    public class SingleWavelengthViewModel : Base.BaseViewModel
    {
        /// <summary>
        /// Placeholder shown for invalid readings, both in the main value and in min/max models.
        /// </summary>
        private const string INVALID_READING_VALUE = "- - -";
        private const string HZ = "Hz";
        private const string KHZ = "kHz";

        private readonly IOffJobResultService resultService;

        /// <summary>
        /// Parsed from the application property on each update; it chooses log or linear text for
        /// readings and min/max results.
        /// </summary>
        private Unit currentPowerUnit;

        private readonly ApplicationStates appStates;


        #region binding properties

        public MinMaxResultModel MinResult
        {
            get => Get<MinMaxResultModel>();
            private set => Set(value);
        }

        public MinMaxResultModel MaxResult
        {
            get => Get<MinMaxResultModel>();
            private set => Set(value);
        }

        public TestVerdict TestRecordVerdict
        {
            get => Get<TestVerdict>();
            private set => Set(value);
        }

        public TestVerdict ValueVerdict
        {
            get => Get<TestVerdict>();
            private set => Set(value);
        }

        public string Value
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string Unit
        {
            get => Get<string>();
            private set => Set(value);
        }

        public TestVerdict Status
        {
            get => Get<TestVerdict>();
            private set => Set(value);
        }

        public string ReferencePowerNotInRange
        {
            get => Get<string>();
            private set => Set(value);
        }
        public string ReferencePowerText => string.Concat(Resources.Power, ":");

        public string ReferencePowerValueWithUnit
        {
            get => Get<string>();
            private set => Set(value);
        }
        public bool IsReferenceViewVisible
        {
            get => Get<bool>();
            private set => Set(value);
        }


        public bool IsThresholdApplied
        {
            get => Get<bool>();
            private set => Set(value);
        }
        public bool IsGlobalVerdictUnknown
        {
            get => Get<bool>();
            private set => Set(value);
        }
        public bool IsMaxThresholdApplied
        {
            get => Get<bool>();
            private set => Set(value);
        }
        public bool IsMinThresholdApplied
        {
            get => Get<bool>();
            private set => Set(value);
        }
        public string MinThresholdValueWithUnit
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string MaxThresholdValueWithUnit
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string Modulation
        {
            get => Get<string>();
            private set => Set(value);
        }
        
        public bool IsMinMaxResultAvailable
        {
            get => Get<bool>();
            private set => Set(value);
        }

        #endregion

        #region constructor


        public SingleWavelengthViewModel(IOffJobResultService resultService, IMessageHub messageHub, ApplicationStates appStates) : base(messageHub)
        {
            this.resultService = resultService;
            this.appStates = appStates;
            Subscribe<OnCurrentMeasureUpdated>(UpdateCurrentMeasure);
            Subscribe<OnCurrentSettingUpdates>(OnPowerUnitUpdate);
            // The first display goes through the same UpdateResults path that later
            // measure-updated messages use.
            UpdateResults();
        }

        private void OnPowerUnitUpdate(OnCurrentSettingUpdates obj)
        {
            // Only a power unit change alters how readings are formatted.
            if (obj.PropertyName != "CurrentPowerUnit")
            {
                return;
            }

            TaskRunner.Current.RunOnUiThread(() =>
            {
                try
                {
                    // A missing key throws and is swallowed by the catch; a value that does not
                    // parse leaves the unit at its default.
                    Enum.TryParse(Application.Current.Properties["CurrentPowerUnit"].ToString(), out currentPowerUnit);
                    if (resultService.CurrentResult != null && resultService.CurrentResult.OpmMeasurement != null)
                    {
                        var measurement = resultService.CurrentResult.OpmMeasurement.Measurements.FirstOrDefault();
                        if (measurement != null)
                        {
                            var reading = measurement.Readings.FirstOrDefault();
                            // Only the reading text and the min/max entries depend on the unit, so
                            // the resets in UpdateResults are not repeated here.
                            UpdateReadings(reading, measurement.Type);
                            CheckIfMinMaxResultsAvailable(measurement.Readings, measurement.Type);
                        }
                    }

                }
                catch (Exception)
                {
                }
            });
        }

        private void UpdateCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
            UpdateResults();
        }

        private void UpdateResults()
        {
            TaskRunner.Current.RunOnUiThread(() =>
            {
                try
                {

                    Enum.TryParse(Application.Current.Properties["CurrentPowerUnit"].ToString(), out currentPowerUnit);
                    var testRecord = resultService.CurrentResult?.TestRecord;

                    if (testRecord != null && testRecord.Status != null)
                    {
                        // Parsed case-insensitively; a status that names no TestVerdict throws,
                        // and the catch then skips every reset and update below.
                        TestRecordVerdict = (TestVerdict)Enum.Parse(typeof(TestVerdict), testRecord.Status, true);
                    }
                    else
                    {
                        TestRecordVerdict = TestVerdict.Unknown;
                    }

                    // Fields are cleared before the measurement is read, so values from a previous
                    // result do not carry into one that lacks them. MinResult, MaxResult and the
                    // threshold texts are not cleared here.
                    Value = string.Empty;
                    Unit = string.Empty;
                    Status = TestVerdict.None;
                    Modulation = string.Empty;
                    ReferencePowerValueWithUnit = string.Empty;
                    ReferencePowerNotInRange = string.Empty;
                    IsReferenceViewVisible = false;
                    IsThresholdApplied = false;
                    IsMinThresholdApplied = false;
                    IsMaxThresholdApplied = false;
                    IsGlobalVerdictUnknown = false;
                    IsMinMaxResultAvailable = false;

                    if (TestRecordVerdict == TestVerdict.Unknown || TestRecordVerdict == TestVerdict.None)
                    {
                        IsGlobalVerdictUnknown = true;
                    }

                    // The value verdict starts as the record verdict. UpdateReadings sets it to
                    // None for an invalid reading, and CheckIfMinMaxResultsAvailable may then
                    // replace it.
                    ValueVerdict = TestRecordVerdict;
                    if (resultService.CurrentResult != null && resultService.CurrentResult.OpmMeasurement != null)
                    {
                        var measurement = resultService.CurrentResult.OpmMeasurement.Measurements.FirstOrDefault();
                        if (measurement != null)
                        {
                            // Only the first measurement and its first reading are shown. The
                            // order matters: the min/max check runs after UpdateReadings and can
                            // override ValueVerdict.
                            var reading = measurement.Readings.FirstOrDefault();
                            UpdateThresholds(measurement);
                            UpdateReadings(reading, measurement.Type);
                            CheckIfMinMaxResultsAvailable(measurement.Readings, measurement.Type);
                            UpdateModulation(measurement.Modulation);
                            UpdateReferences(measurement);
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        private void CheckIfMinMaxResultsAvailable(System.Collections.Generic.List<Reading> readings, MeasurementType type)
        {
            if (readings != null)
            {
                // When any Min or Max reading exists, the global verdict is shown as unknown and
                // the value verdict comes from the first reading in the list, whatever its kind.
                IsMinMaxResultAvailable = readings.Any(x => x.Kind == ReadingKind.Max || x.Kind == ReadingKind.Min);
                if (IsMinMaxResultAvailable)
                {
                    IsGlobalVerdictUnknown = true;
                    ValueVerdict = readings.FirstOrDefault().Status;
                }

                var maxReading =
                    readings.FirstOrDefault(x => x.Kind == ReadingKind.Max);
                // MaxResult and MinResult are replaced only when a matching reading is found, so a
                // result without one keeps the previous model.
                if (maxReading != null)
                {
                    MaxResult = UpdateMinMaxResult(maxReading, type);
                }

                var minReading =
                    readings.FirstOrDefault(x => x.Kind == ReadingKind.Min);
                if (minReading != null)
                {
                    MinResult = UpdateMinMaxResult(minReading, type);
                }
            }
        }

        /// <summary>
        /// Builds a min/max model from one reading with the same formatting and validity rules as
        /// UpdateReadings, except that on-job mode does not force the log text and no reference
        /// warning is set.
        /// </summary>
        private MinMaxResultModel UpdateMinMaxResult(Reading reading, MeasurementType type)
        {
            var minMax = new MinMaxResultModel();

            // An empty validity is written back onto the reading itself as Valid; the parse below
            // is case-sensitive.
            if (string.IsNullOrEmpty(reading.Validity))
            {
                reading.Validity = Validity.Valid.ToString();
            }

            var validity = (Validity)Enum.Parse(typeof(Validity), reading.Validity);
            string formattedReading;
            // Loss measurements and the dBm or logarithmic units use the log string; other cases use
            // the linear one.
            if (type == MeasurementType.Loss || currentPowerUnit == Ralsanex.Kernos.Unit.dBm || currentPowerUnit == Ralsanex.Kernos.Unit.ProprietaryLogarithmic)
            {
                formattedReading = reading.Formatted.Log;
            }
            else
            {
                formattedReading = reading.Formatted.Linear;
            }

            // The formatted text is expected as number, space, unit: for "-3.21 dBm" the unit is
            // "dBm" and the value "-3.21". Everything after the first space, spaces included,
            // becomes the unit.
            string unit = formattedReading.Substring(formattedReading.IndexOf(" ", StringComparison.Ordinal) + 1);
            formattedReading = formattedReading.Substring(0, formattedReading.IndexOf(" ", StringComparison.Ordinal));
            // Verdict, kind and timestamp are copied before the validity switch, which can still
            // clear the verdict.
            minMax.Verdict = reading.Status;
            minMax.Kind = reading.Kind;
            minMax.DateTime = reading.Timestamp;

            switch (validity)
            {
                // An invalid reading shows the dash placeholder with no unit and no verdict,
                // replacing the status copied above.
                case Validity.Invalid:
                    minMax.Value = INVALID_READING_VALUE;
                    minMax.Verdict = TestVerdict.None;
                    minMax.Unit = string.Empty;
                    break;
                case Validity.Underrange:
                    // A Power measurement out of range shows a Low/High word with no unit; other
                    // types keep the number.
                    minMax.Value = type == MeasurementType.Power ? Resources.Low : formattedReading;
                    minMax.Unit = type == MeasurementType.Power ? string.Empty : unit;
                    break;
                case Validity.Overrange:
                    minMax.Value = type == MeasurementType.Power ? Resources.High : formattedReading;
                    minMax.Unit = type == MeasurementType.Power ? string.Empty : unit;
                    break;
                default:
                    minMax.Value = formattedReading;
                    minMax.Unit = unit;
                    break;
            }

            return minMax;
        }

        private void UpdateThresholds(Measurement measurement)
        {
            // Each bound is shown only when both the thresholds object and that bound exist; its
            // text is always the log form, whatever the power unit.
            IsMaxThresholdApplied = measurement.Thresholds != null && measurement.Thresholds.Max != null;
            IsMinThresholdApplied = measurement.Thresholds != null && measurement.Thresholds.Min != null;
            IsThresholdApplied = IsMaxThresholdApplied || IsMinThresholdApplied;

            if (IsMaxThresholdApplied)
            {
                MaxThresholdValueWithUnit = measurement.Thresholds.Max.Formatted.Log;
            }

            if (IsMinThresholdApplied)
            {
                MinThresholdValueWithUnit = measurement.Thresholds.Min.Formatted.Log;
            }
        }

        private void UpdateReferences(Measurement measurement)
        {
            // Reference power is shown only for loss measurements that have a reference.
            IsReferenceViewVisible = measurement.Type == MeasurementType.Loss && measurement.Reference != null;
            if (IsReferenceViewVisible)
            {
                // Always the log text, so a power unit change needs no refresh here. When the view
                // is hidden, the text stays as UpdateResults cleared it.
                ReferencePowerValueWithUnit = measurement.Reference.Formatted.Log;
            }
        }

        private void UpdateModulation(int? modulation)
        {
            // Values above 999 are divided by 1000 with integer division: 2000 becomes "2 kHz",
            // 1500 becomes "1 kHz", and 999 stays "999 Hz". A null modulation leaves the text as
            // UpdateResults cleared it.
            var modulationUnit = HZ;
            if (modulation.HasValue)
            {
                if (modulation > 999)
                {
                    modulation /= 1000;
                    modulationUnit = KHZ;
                }

                Modulation = Resources.Modulation + modulation + " " + modulationUnit;
            }
        }

        private void UpdateReadings(Reading reading, MeasurementType type)
        {
            // A null reading leaves Value, Unit, Status and ReferencePowerNotInRange as they were:
            // cleared when called from UpdateResults, but still holding the previous texts after a
            // power unit change.
            if (reading != null)
            {
                if (string.IsNullOrEmpty(reading.Validity))
                {
                    reading.Validity = Validity.Valid.ToString();
                }

                var validity = (Validity)Enum.Parse(typeof(Validity), reading.Validity);
                string formattedReading;
                // On-job mode always shows the log text. Off-job, loss measurements and the dBm or
                // logarithmic units use it too; other cases show the linear text.
                if (appStates.AppMode == ApplicationStates.ApplicationMode.Onjob ||
                    type == MeasurementType.Loss || currentPowerUnit == Ralsanex.Kernos.Unit.dBm || currentPowerUnit == Ralsanex.Kernos.Unit.ProprietaryLogarithmic)
                {
                     formattedReading = reading.Formatted.Log;     
                }
                else
                {
                    formattedReading = reading.Formatted.Linear;
                }
                
                string unit = formattedReading.Substring(formattedReading.IndexOf(" ", StringComparison.Ordinal) + 1);
                formattedReading = formattedReading.Substring(0, formattedReading.IndexOf(" ", StringComparison.Ordinal));
                switch (validity)
                {
                    case Validity.Invalid:
                        Value = INVALID_READING_VALUE;
                        ValueVerdict = TestVerdict.None;
                        Unit = string.Empty;
                        ReferencePowerNotInRange = string.Empty;
                        break;
                    // For types other than Power, an underrange reading keeps its number and sets
                    // the HighPower reference warning, and an overrange one sets LowPower. Power
                    // instead shows the Low or High word, with no unit and no warning.
                    case Validity.Underrange:
                        Value = type == MeasurementType.Power ? Resources.Low : formattedReading;
                        Unit = type == MeasurementType.Power ? string.Empty : unit;
                        ReferencePowerNotInRange = type == MeasurementType.Power ? string.Empty : Resources.HighPower;
                        break;
                    case Validity.Overrange:
                        Value = type == MeasurementType.Power ? Resources.High : formattedReading;
                        Unit = type == MeasurementType.Power ? string.Empty : unit;
                        ReferencePowerNotInRange = type == MeasurementType.Power ? string.Empty : Resources.LowPower;
                        break;
                    default:
                        Value = formattedReading;
                        Unit = unit;
                        ReferencePowerNotInRange = string.Empty;
                        break;
                }

                // Status takes the reading's own verdict in every validity case, invalid included.
                Status = reading.Status;
            }
        }

        #endregion
    }
}
