/*
 * Builds the per-wavelength rows of an OPM result view from the current result held by the off-job
 * result service. The constructor subscribes to measure and setting updates and calls
 * UpdateResults at once. Each rebuild runs on the UI thread and parses the power unit from
 * application properties. It then takes up to three measurements (off-job) or four (on-job) and
 * fills new result, threshold and reference collections through the private Update helpers. The
 * threshold helper reads the Is*ThresholdApplied flags, so those flags are set before the
 * per-measurement loop. A power unit change rebuilds only the result rows.
 */
using Easy.MessageHub;
using Ralsanex.Kernos;
using Ralsanex.Mvvm;
using Ralsanex.Opm.Core;
using Ralsanex.TestFlow.Plugin.Opm.Events;
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Xamarin.Forms;
using Unit = Ralsanex.Kernos.Unit;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels
{
    using Resources = Ralsanex.TestFlow.Plugin.Opm.Resources.Resources;
    public class MultiWavelengthViewModel : Base.BaseViewModel
    {
        #region Constants

        /// <summary>
        /// Shown in place of the number when a reading's validity is Invalid; the unit is blanked
        /// along with it.
        /// </summary>
        private const string INVALID_READING_VALUE = "- - -";
        private const string COLON = ":";
        /// <summary>
        /// Caps on how many measurements are shown. Off-job shows the first three and on-job the
        /// first four, in the order the measurement array holds them.
        /// </summary>
        private const int MAX_WAVELENGTHS_DISPLAYED_OFFJOB = 3;
        private const int MAX_WAVELENGTHS_DISPLAYED_ONJOB = 4;

        #endregion

        #region Variables

        private readonly IOffJobResultService resultService;
        private readonly ApplicationStates appStat;
        /// <summary>
        /// Power unit last parsed from application properties. UpdateReadings uses it to choose log
        /// or linear text, so every rebuild parses it before any reading is formatted.
        /// </summary>
        Unit currentPowerUnit;
        #endregion

        #region Public Properties

        /// <summary>
        /// Bound rows. Each rebuild replaces the whole collection rather than editing it in place.
        /// </summary>
        public ObservableCollection<ResultPerWavelengthModel> ResultsPerWavelength
        {
            get => Get<ObservableCollection<ResultPerWavelengthModel>>();
            private set => Set(value);
        }

        public ObservableCollection<DetailTableModel> ThresholdsPerWavelength
        {
            get => Get<ObservableCollection<DetailTableModel>>();
            private set => Set(value);
        }
        public ObservableCollection<DetailTableModel> ReferencesPerWavelength
        {
            get => Get<ObservableCollection<DetailTableModel>>();
            private set => Set(value);
        }

        public bool IsReferenceViewVisible
        {
            get => Get<bool>();
            private set => Set(value ? value : false);
        }

        public bool IsThresholdApplied
        {
            get => Get<bool>();
            private set => Set(value);
        }


        /// <summary>
        /// The setter also sets MinimumText to the localized minimum label, or to empty when false,
        /// before the flag itself is stored.
        /// </summary>
        public bool IsMinThresholdApplied
        {
            get => Get<bool>();
            private set
            {
                MinimumText = value ? Resources.Minimum : string.Empty;
                Set(value);
            }
        }

        public bool IsMaxThresholdApplied
        {
            get => Get<bool>();
            private set

            {
                MaximumText = value ? Resources.Maximum : string.Empty;
                Set(value);
            }
        }
        public string MinimumText
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string MaximumText
        {
            get => Get<string>();
            private set => Set(value);
        }

        /// <summary>
        /// True when exactly one of minimum and maximum thresholds appears among the shown
        /// measurements; drives the third threshold column.
        /// </summary>
        public bool IsSingleThreshold
        {
            get => Get<bool>();
            private set => Set(value);
        }



        #endregion

        #region Construtors

        public MultiWavelengthViewModel(IOffJobResultService resultService, ApplicationStates appStates, IAppSettingsService appSettingsService, IMessageHub messageHub) : base(messageHub)
        {
            this.resultService = resultService;
            appStat = appStates;
            // Both subscriptions are made before the first UpdateResults call, which fills the
            // view without waiting for a measure event.
            Subscribe<OnCurrentMeasureUpdated>(UpdateCurrentMeasure);
            Subscribe<OnCurrentSettingUpdates>(OnPowerUnitUpdate);
            UpdateResults();
        }

        /// <summary>
        /// Ignores every setting change except CurrentPowerUnit. It rebuilds only the result rows,
        /// so the threshold and reference tables and the threshold flags keep their previous
        /// values.
        /// </summary>
        private void OnPowerUnitUpdate(OnCurrentSettingUpdates obj)
        {

            if (obj.PropertyName != "CurrentPowerUnit")
            {
                return;
            }

            TaskRunner.Current.RunOnUiThread(() =>
            {
                try
                {
                    // If parsing fails, TryParse sets currentPowerUnit to the enum's default
                    // value.
                    Enum.TryParse(Application.Current.Properties["CurrentPowerUnit"].ToString(),
                        out currentPowerUnit);
                    var updateResult = new List<ResultPerWavelengthModel>();

                    if (resultService.CurrentResult != null && resultService.CurrentResult.OpmMeasurement != null)
                    {
                        // Take runs before OrderBy, so off-job keeps the first three stored
                        // measurements and then sorts them. For example, stored 1550, 1310, 1490,
                        // 1625 displays as 1310, 1490, 1550. On-job keeps the stored order.
                        var measurements = (appStat.AppMode == ApplicationStates.ApplicationMode.Offjob
                            ? resultService.CurrentResult.OpmMeasurement.Measurements?.Take(MAX_WAVELENGTHS_DISPLAYED_OFFJOB)
                                .OrderBy(x => x.Wavelength.Value).ToList()
                            : resultService.CurrentResult.OpmMeasurement.Measurements?
                                .Take(MAX_WAVELENGTHS_DISPLAYED_ONJOB)
                                .ToList());

                        if (measurements != null)
                        {
                            foreach (var measurement in measurements)
                            {
                                var resultPerWavelength = new ResultPerWavelengthModel();
                                var wavelength = measurement?.Wavelength;

                                UpdateWavelengthWithUnit(wavelength, resultPerWavelength);
                                UpdateReadings(resultPerWavelength, measurement);
                                updateResult.Add(resultPerWavelength);
                            }
                        }
                    }


                    // Any exception above is swallowed by the empty catch, so after a failure the
                    // previously bound rows stay in place.
                    ResultsPerWavelength = new ObservableCollection<ResultPerWavelengthModel>(updateResult);

                }
                catch (Exception)
                {

                }
            });

        }

        #endregion

        #region Private Methods

        private void UpdateCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
            UpdateResults();
        }

        /// <summary>
        /// Full rebuild of rows, thresholds, references and flags. It runs at construction and on
        /// every measure update.
        /// </summary>
        private void UpdateResults()
        {
            TaskRunner.Current.RunOnUiThread(() =>
            {
                try
                {
                    Enum.TryParse(Application.Current.Properties["CurrentPowerUnit"].ToString(),
                        out currentPowerUnit);

                    var updateResult = new List<ResultPerWavelengthModel>();
                    var updateThresholdValues = new ObservableCollection<DetailTableModel>();
                    var updateReferenceValues = new ObservableCollection<DetailTableModel>();
                    // This chained assignment clears these three flags. The min and max flags are
                    // only reassigned when measurements exist.
                    IsThresholdApplied = IsSingleThreshold = IsReferenceViewVisible = false;

                    if (resultService.CurrentResult != null && resultService.CurrentResult.OpmMeasurement != null)
                    {
                        var measurements = (appStat.AppMode == ApplicationStates.ApplicationMode.Offjob
                            ? resultService.CurrentResult.OpmMeasurement.Measurements?.Take(MAX_WAVELENGTHS_DISPLAYED_OFFJOB).OrderBy(x => x.Wavelength.Value).ToList()
                            : resultService.CurrentResult.OpmMeasurement.Measurements?.Take(MAX_WAVELENGTHS_DISPLAYED_ONJOB)
                                .ToList());

                        if (measurements != null)
                        {
                            // The reference table is shown when any displayed measurement is a
                            // loss measurement.
                            IsReferenceViewVisible = measurements.Any(x => x.Type == MeasurementType.Loss);

                            IsMinThresholdApplied =
                                measurements.Any(x => x.Thresholds != null && x.Thresholds.Min != null);

                            IsMaxThresholdApplied =
                                measurements.Any(x => x.Thresholds != null && x.Thresholds.Max != null);

                            IsThresholdApplied = IsMaxThresholdApplied || IsMinThresholdApplied;

                            // Exclusive or of the two flags. For example, one wavelength with only
                            // Min and another with only Max sets both flags, so IsSingleThreshold
                            // stays false.
                            if ((IsMinThresholdApplied && !IsMaxThresholdApplied) ||
                                (!IsMinThresholdApplied && IsMaxThresholdApplied))
                            {
                                IsSingleThreshold = true;
                            }

                            foreach (var measurement in measurements)
                            {
                                var resultPerWavelength = new ResultPerWavelengthModel();
                                var thresholdPerWavelength = new DetailTableModel();
                                var referencePerWavelength = new DetailTableModel();
                                var wavelength = measurement?.Wavelength;
                                var thresholds = measurement?.Thresholds;

                                UpdateWavelengthWithUnit(wavelength, resultPerWavelength);
                                UpdateReadings(resultPerWavelength, measurement);
                                // Called for every shown measurement, so the threshold table gets
                                // one row per wavelength even where that wavelength has no
                                // thresholds.
                                UpdateThresholdValues(thresholds, resultPerWavelength, thresholdPerWavelength,
                                    updateThresholdValues);

                                if (IsReferenceViewVisible)
                                {
                                    var reference = measurement?.Reference;
                                    UpdateReferenceValues(reference, referencePerWavelength, resultPerWavelength, updateReferenceValues);
                                }

                                updateResult.Add(resultPerWavelength);
                            }
                        }
                    }


                    // The new collections are assigned at the end, so each bound property changes
                    // once per rebuild.
                    ResultsPerWavelength = new ObservableCollection<ResultPerWavelengthModel>(updateResult);
                    ThresholdsPerWavelength = new ObservableCollection<DetailTableModel>(updateThresholdValues);
                    ReferencesPerWavelength = new ObservableCollection<DetailTableModel>(updateReferenceValues);
                }
                catch (Exception)
                {

                }
            });
        }

        /// <summary>
        /// Fills the value, unit and both verdicts of one row from the measurement's first reading.
        /// With no reading, the row keeps its empty value and unit.
        /// </summary>
        private void UpdateReadings(ResultPerWavelengthModel resultPerWavelength, Measurement measurement)
        {
            //If no readings is found then log and linear remains empty.
            var reading = measurement?.Readings.FirstOrDefault();

            if (reading != null)
            {
                string result;
                //If app mode is on job then log will be used for display.
                //Log value will be used if measurement type is loss.
                if (appStat.AppMode == ApplicationStates.ApplicationMode.Onjob ||
                    measurement.Type == MeasurementType.Loss || 
                    currentPowerUnit == Unit.dBm ||
                    currentPowerUnit == Unit.ProprietaryLogarithmic)
                {
                    result = reading.Formatted.Log;
                }
                else
                {
                    result = reading.Formatted.Linear;
                }

                // Formatted text is split at the first space, so "-12.34 dBm" gives the value
                // "-12.34" and the unit "dBm". Without a space, Substring(0, -1) throws, and the
                // caller's catch ends the rebuild.
                var unit = result.Substring(result.IndexOf(" ", StringComparison.Ordinal) + 1);
                result = result.Substring(0, result.IndexOf(" ", StringComparison.Ordinal));
                resultPerWavelength.ResultVerdict = reading.Status;
                resultPerWavelength.ResultValueVerdict = reading.Status;

                // An empty validity is written back onto the reading as Unknown, so Enum.Parse
                // receives a name. Unknown then falls into the default case.
                if (string.IsNullOrEmpty(reading.Validity))
                    reading.Validity = Validity.Unknown.ToString();

                switch ((Validity)Enum.Parse(typeof(Validity), reading.Validity))
                {
                    case Validity.Invalid:
                        resultPerWavelength.ResultValue = INVALID_READING_VALUE;
                        resultPerWavelength.ResultUnit = string.Empty;
                        // Only the value verdict is cleared. ResultVerdict keeps the reading's
                        // status.
                        resultPerWavelength.ResultValueVerdict = TestVerdict.None;
                        break;

                    case Validity.Underrange:
                        // Out-of-range power readings show localized low or high text without a
                        // unit. Other measurement types keep the number and its unit.
                        resultPerWavelength.ResultValue = measurement.Type == MeasurementType.Power ? Resources.Low : result;
                        resultPerWavelength.ResultUnit = measurement.Type == MeasurementType.Power ? string.Empty : unit;
                        break;

                    case Validity.Overrange:
                        resultPerWavelength.ResultValue = measurement.Type == MeasurementType.Power ? Resources.High : result;
                        resultPerWavelength.ResultUnit = measurement.Type == MeasurementType.Power ? string.Empty : unit;
                        break;

                    default:
                        resultPerWavelength.ResultValue = result;
                        resultPerWavelength.ResultUnit = unit;
                        break;
                }
            }
        }
        /// <summary>
        /// Adds one reference row using log text. Column 2 visibility copies Column 1's, and Column
        /// 3 is always hidden.
        /// </summary>
        private void UpdateReferenceValues(Reference reference, DetailTableModel referencePerWavelength, ResultPerWavelengthModel resultPerWavelength, ICollection<DetailTableModel> referencesPerWavelength)
        {
            // A null WavelengthWithUnit plus the colon gives ":", which is not empty, so Column 0
            // is still shown.
            referencePerWavelength.Column0Value = resultPerWavelength.WavelengthWithUnit + COLON;
            referencePerWavelength.Column1Value = reference?.Formatted.Log;
            referencePerWavelength.IsColumn0ValueVisible = !string.IsNullOrEmpty(referencePerWavelength.Column0Value);
            referencePerWavelength.IsColumn1ValueVisible = !string.IsNullOrEmpty(referencePerWavelength.Column1Value);
            referencePerWavelength.IsColumn2ValueVisible = !string.IsNullOrEmpty(referencePerWavelength.Column1Value);
            referencePerWavelength.IsColumn3ValueVisible = false;
            referencesPerWavelength.Add(referencePerWavelength);
        }
        /// <summary>
        /// Column 1 holds the minimum and Column 2 the maximum, as log text or null.
        /// </summary>
        private void UpdateThresholdValues(Thresholds thresholds, ResultPerWavelengthModel resultPerWavelength, DetailTableModel thresholdPerWavelength, ObservableCollection<DetailTableModel> thresholdsPerWavelength)
        {
            thresholdPerWavelength.Column0Value = resultPerWavelength.WavelengthWithUnit + COLON;
            thresholdPerWavelength.Column1Value = thresholds != null && thresholds.Min != null ? thresholds.Min.Formatted.Log : null;
            thresholdPerWavelength.Column2Value = thresholds != null && thresholds.Max != null ? thresholds.Max.Formatted.Log : null;
            // Visibility comes from the view-wide flags, not from this row. A wavelength without a
            // minimum still shows the column when another wavelength has one.
            thresholdPerWavelength.IsColumn1ValueVisible = IsMinThresholdApplied;
            thresholdPerWavelength.IsColumn2ValueVisible = IsMaxThresholdApplied;
            thresholdPerWavelength.IsColumn3ValueVisible = IsSingleThreshold;
            thresholdsPerWavelength.Add(thresholdPerWavelength);
        }


        private void UpdateWavelengthWithUnit(Wavelength wavelength, ResultPerWavelengthModel resultPerWavelength)
        {
            // A null wavelength leaves WavelengthWithUnit at its previous value, which is unset on
            // a new row.
            if (wavelength != null)
            {
                resultPerWavelength.WavelengthWithUnit = wavelength.Formatted.Length;
            }
        }

        #endregion
    }
}
