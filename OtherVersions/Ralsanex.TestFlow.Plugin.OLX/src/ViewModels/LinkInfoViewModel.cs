/*
 * Fills the bindable text, unit and verdict properties of a link summary from the result service's
 * current result. UpdateResults runs once from the constructor and again on each
 * OnCurrentMeasureUpdated or OnCurrentUnitUpdates message. It clears the power state, reads the
 * worst loss and worst ORL link results of the OLM measurement, gets verdicts from threshold
 * validators for each result's own wavelength, and calls UpdatePowerValues to build the
 * per-wavelength power rows. It then formats every value as a string. NavigateToLinkDetailsCommand
 * opens link details in a way that depends on the application mode and the navigation stack, and
 * GoBack pops the application state.
 */
using Easy.MessageHub;
using Microsoft.AppCenter.Crashes;
using Ralsanex.Kernos;
using Ralsanex.Olm;
using Ralsanex.Olx.Core;
using Ralsanex.Otdr;
using Ralsanex.Otdr.Value;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Ralsanex.TestFlow.Plugin.OLX.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

using Olx = Ralsanex.Olx.Core.Models;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    /// <summary>
    /// Every bindable property has a private setter, so the view can only read them, and they
    /// change only through UpdateResults and UpdatePowerValues.
    /// </summary>
    public class LinkInfoViewModel : BaseViewModel
    {
        // dependencies
        private readonly ApplicationStates appStates;
        private readonly IOffJobResultService resultService;
        private readonly IDistanceUnitService distanceUnitService;

        #region Bindable Properties

        public string LengthText { get; } = Resources.Resources.Length;

        /// <summary>
        /// Holds the length number formatted with "W3". The unit that formatting picks is written
        /// separately to LengthUnit.
        /// </summary>
        public string LengthValue
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string LengthUnit
        {
            get => Get<string>();
            private set => Set(value);
        }

        public Olx.TestVerdict LengthTestVerdict
        {
            get => Get<Olx.TestVerdict>();
            private set => Set(value);
        }

        /// <summary>
        /// Pairs the length verdict with IsSupportAdvisoryMode. UpdateResults rebuilds it after the
        /// verdicts are set, so both values come from the same pass.
        /// </summary>
        public AdvisorModeWithVerdict LengthTestVerdictWithMode
        {
            get => Get<AdvisorModeWithVerdict>();
            private set => Set(value);
        }

        public string LossText { get; } = Resources.Resources.LossText;
        public string LossValue
        {
            get => Get<string>();
            private set => Set(value);
        }

        public Olx.TestVerdict LossTestVerdict
        {
            get => Get<Olx.TestVerdict>();
            private set => Set(value);
        }

        public AdvisorModeWithVerdict LossTestVerdictWithMode
        {
            get => Get<AdvisorModeWithVerdict>();
            private set => Set(value);
        }

        public string OrlText { get; } = Resources.Resources.Orl;
        public string OrlValue
        {
            get => Get<string>();
            private set => Set(value);
        }

        public Olx.TestVerdict OrlTestVerdict
        {
            get => Get<Olx.TestVerdict>();
            private set => Set(value);
        }

        public AdvisorModeWithVerdict OrlTestVerdictWithMode
        {
            get => Get<AdvisorModeWithVerdict>();
            private set => Set(value);
        }

        public string SelectedWavelength
        {
            get => Get<string>();
            private set => Set(value);
        }

        public Olx.TestVerdict TestRecordVerdict
        {
            get => Get<Olx.TestVerdict>();
            private set => Set(value);
        }

        public string WorstWavelengthForLoss
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string WorstWavelengthForOrl
        {
            get => Get<string>();
            private set => Set(value);
        }

        public bool IsSupportAdvisoryMode
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public bool IsStarImageVisible
        {
            get => Get<bool>();
            private set => Set(value);
        }

        /// <summary>
        /// A five-star value converted from the test record's advisor rating. Null means there is
        /// no rating, which in advisory mode hides the star image and forces TestRecordVerdict to
        /// NotDone.
        /// </summary>
        public double? AdvisorRating
        {
            get => Get<double?>();
            private set => Set(value);
        }

        /// <summary>
        /// False only when the measurement mode is Average.
        /// </summary>
        public bool ShowLinkView
        {
            get => Get<bool>();
            private set => Set(value);
        }
        #endregion Bindable Properties

        public ICommand NavigateToLinkDetailsCommand { get; private set; }

        public LinkInfoViewModel(ApplicationStates appStates, IOffJobResultService resultService, IMessageHub messageHub,
            IDistanceUnitService distanceUnitService) : base(messageHub)
        {
            this.resultService = resultService;
            this.appStates = appStates;
            this.distanceUnitService = distanceUnitService;

            NavigateToLinkDetailsCommand = new Command(NavigateToLinkDetailsPage);

            // These must exist before UpdateResults runs, because it calls
            // PowerPerWavelength.Clear() first; a null list would throw, the catch would report
            // it, and no property would be filled.
            PowerPerWavelength = new List<DetailPerWavelengthModel>();
            SingleWavelengthPower = new DetailPerWavelengthModel();
            Subscribe<OnCurrentMeasureUpdated>(UpdateCurrentMeasure);
            Subscribe<OnCurrentUnitUpdates>(UpdateCurrentDistanceUnit);
            UpdateResults();
        }

        /// <summary>
        /// A unit change recomputes everything, so the length string is formatted again with the
        /// new distance unit.
        /// </summary>
        private void UpdateCurrentDistanceUnit(OnCurrentUnitUpdates obj)
        {
            UpdateResults();
        }

        private void UpdateCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
            UpdateResults();
        }

        public Olx.MeasurementType MeasurementType
        {
            get => Get<Olx.MeasurementType>();
            private set => Set(value);
        }

        /// <summary>
        /// True when at least one wavelength fails on cumulated loss while its link loss does not
        /// fail. It is false when there is no OLM measurement.
        /// </summary>
        public bool DemarcationSectionLossFailLinkLossPass
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public Unit PowerUnit
        {
            get => Get<Unit>();
            private set => Set(value);
        }

        public bool ShowPower
        {
            get => Get<bool>();
            private set => Set(value);
        }

        /// <summary>
        /// Holds the first power row only when exactly one filtered power result is shown.
        /// Otherwise it is an empty model.
        /// </summary>
        public DetailPerWavelengthModel SingleWavelengthPower
        {
            get => Get<DetailPerWavelengthModel>();
            private set => Set(value);
        }

        public List<DetailPerWavelengthModel> PowerPerWavelength
        {
            get => Get<List<DetailPerWavelengthModel>>();
            private set => Set(value);
        }

        /// <summary>
        /// HasSinglePowerValue and HasSecondPowerValue are never both true, and both are false when
        /// no power is shown.
        /// </summary>
        public bool HasSinglePowerValue
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public bool HasSecondPowerValue
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public Olx.SpecializedTest SpecializedTest
        {
            get => Get<Olx.SpecializedTest>();
            private set => Set(value);
        }

        private void UpdateResults()
        {
            // The NaN values stay in place when there is no OLM measurement, and the formatting
            // steps below still run on them.
            var length = (Distance)double.NaN;
            var loss = (Loss)double.NaN;
            var wavelength = (Wavelength)double.NaN;
            var orl = (Orl)double.NaN;
            var wavelength2 = (Wavelength)double.NaN;

            // Power state is cleared before the try, so a result without power readings never
            // shows rows left over from an earlier result.
            ShowPower = false;
            PowerPerWavelength.Clear();
            HasSinglePowerValue = false;
            HasSecondPowerValue = false;
            PowerUnit = Unit.None;
            // Any exception ends the update and is reported to Crashes. Properties assigned before it
            // keep their new values and the rest keep the old ones.
            try
            {
                // In Offjob mode the unit is first loaded from the test flow handle. The formatter
                // then gets the current unit, so the length formatted below uses it.
                if (appStates.AppMode == ApplicationStates.ApplicationMode.Offjob)
                {
                    distanceUnitService.SetCurrentUnitFromTfm(appStates.TestFlowHandle);
                }

                OtdrFormatter.CurrentFormatter.DistanceUnit = distanceUnitService.CurrentUnit;
                var advisoryModeHelper = new AdvisoryModeExtensions();
                var specializedTest = Olx.SpecializedTest.None;
                Unit unit;
                if (resultService.CurrentResult != null)
                {
                    if (resultService.CurrentResult.OlmMeasurement != null)
                    {
                        // The worst-loss and worst-ORL results can come from different
                        // wavelengths. Each one is validated with the validator for its own
                        // wavelength, and each wavelength is shown separately.
                        var worstLossResult = resultService.CurrentResult.OlmMeasurement.LinkResults.WorstLoss;
                        var worstOrlResult = resultService.CurrentResult.OlmMeasurement.LinkResults.WorstOrl;
                        length = new Distance(resultService.CurrentResult.OlmMeasurement.LinkLength,
                            resultService.CurrentResult.OlmMeasurement.LinkLengthAccuracy);
                        loss = new Loss(worstLossResult.Loss, worstLossResult.LossAccuracy);
                        wavelength = (Wavelength)worstLossResult.Wavelength;
                        orl = new Orl(worstOrlResult.Orl, worstOrlResult.OrlAccuracy);
                        wavelength2 = (Wavelength)worstOrlResult.Wavelength;

                        var thresholdsValidator = ThresholdsValidator.Create(resultService.CurrentResult.OlmMeasurement);

                        var tholdsValidator = thresholdsValidator.GetValidator(worstLossResult.Wavelength);
                        LossTestVerdict = tholdsValidator.ValidateLinkLoss(worstLossResult.Loss).ToTestVerdict();

                        var tholdsValidator2 = thresholdsValidator.GetValidator(worstOrlResult.Wavelength);
                        OrlTestVerdict = tholdsValidator2.ValidateLinkOrl(worstOrlResult.Orl).ToTestVerdict();

                        DemarcationSectionLossFailLinkLossPass = IsDemarcationSectionLossFailLinkLossPass;

                        UpdatePowerValues(); // Always show power values even if measure is a failure
                    }
                    else
                    {
                        LossTestVerdict = Olx.TestVerdict.NotDone;
                        OrlTestVerdict = Olx.TestVerdict.NotDone;
                        DemarcationSectionLossFailLinkLossPass = false;
                        ShowPower = false;
                    }
                    // These steps run for any non-null result, even one without an OLM
                    // measurement. GetSpecializedTest returns None when it gets null.
                    MeasurementType = resultService.CurrentResult.TestRecord.Mode;
                    specializedTest = GetSpecializedTest(resultService.CurrentResult.OlmMeasurement);
                    LengthTestVerdict = ThresholdsValidator.ValidateLinkLength(resultService.CurrentResult.OlmMeasurement).ToTestVerdict();
                    IsSupportAdvisoryMode = advisoryModeHelper.IsSupportAdvisoryMode(resultService.CurrentResult.TestRecord);
                    ShowLinkView = MeasurementType != Olx.MeasurementType.Average;
                    AdvisorRating = OlmMeasurement.ConvertAdvisorRatingToFiveStarRating(resultService.CurrentResult.TestRecord.AdvisorRating);
                    IsStarImageVisible = IsSupportAdvisoryMode && AdvisorRating.HasValue;
                    // Example: if advisory mode is supported and the rating is null, the verdict
                    // is NotDone. If advisory mode is not supported, the record's own verdict is
                    // used, with or without a rating.
                    TestRecordVerdict = IsSupportAdvisoryMode && !AdvisorRating.HasValue
                        ? Olx.TestVerdict.NotDone
                        : resultService.CurrentResult.TestRecord.Verdict;
                }
                else
                {
                    TestRecordVerdict = Olx.TestVerdict.NotDone;
                    LengthTestVerdict = Olx.TestVerdict.NotDone;
                    LossTestVerdict = Olx.TestVerdict.NotDone;
                    OrlTestVerdict = Olx.TestVerdict.NotDone;
                    specializedTest = Olx.SpecializedTest.None;
                    DemarcationSectionLossFailLinkLossPass = false;
                    ShowPower = false;
                }

                // The "W3" format reports the unit it chose through the out parameter, and that
                // unit becomes LengthUnit.
                LengthValue = length.ToString("W3", null, out unit);
                LengthUnit = unit.ToString();
                LossValue = loss.ToString("G1", null);
                WorstWavelengthForLoss = wavelength.ToString("N", null);
                OrlValue = orl.ToString("G1", null);
                WorstWavelengthForOrl = wavelength2.ToString("N", null);
                SpecializedTest = specializedTest;

                // These three are built after all verdicts and IsSupportAdvisoryMode are assigned
                // in this pass. In the no-result branch IsSupportAdvisoryMode keeps the value it
                // had before.
                LengthTestVerdictWithMode = new AdvisorModeWithVerdict
                {
                    IsAdvisorMode = IsSupportAdvisoryMode,
                    Verdict = LengthTestVerdict
                };
                OrlTestVerdictWithMode = new AdvisorModeWithVerdict
                {
                    IsAdvisorMode = IsSupportAdvisoryMode,
                    Verdict = OrlTestVerdict
                };
                LossTestVerdictWithMode = new AdvisorModeWithVerdict
                {
                    IsAdvisorMode = IsSupportAdvisoryMode,
                    Verdict = LossTestVerdict
                };
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
            }
        }

        /// <summary>
        /// Needs a non-null CurrentResult and OlmMeasurement; it is only read inside the branch
        /// that checks both. It tests the Fail bit of each MeasureState by masking. Example: if
        /// 1310 fails cumulated loss but passes link loss, the result is true, even when 1550 fails
        /// both.
        /// </summary>
        private bool IsDemarcationSectionLossFailLinkLossPass
        {
            get
            {
                bool result = false;
                var thresholdsValidator = ThresholdsValidator.Create(resultService.CurrentResult.OlmMeasurement);

                foreach (var item in resultService.CurrentResult.OlmMeasurement.LinkResults)
                {
                    var tholdsValidator = thresholdsValidator.GetValidator(item.Wavelength);
                    var cld = tholdsValidator.ValidateCumulatedLoss((Loss)item.CumulatedLoss);
                    var lnkLoss = tholdsValidator.ValidateLinkLoss(item.Loss);
                    bool cldFail = (cld & MeasureState.Fail) == MeasureState.Fail ? true : false;
                    bool lnkFail = (lnkLoss & MeasureState.Fail) == MeasureState.Fail ? true : false;

                    if (cldFail && !lnkFail)
                    {
                        result = true;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Runs only when an OLM measurement exists. It rebuilds the power rows, the single/second
        /// flags, PowerUnit and SingleWavelengthPower.
        /// </summary>
        private void UpdatePowerValues()
        {
            var list = new List<DetailPerWavelengthModel>();
            var ponStandard = new PonStandardExtension();
            // A new list is assigned instead of clearing the old one, so bound views get a change
            // notification and never see a list that is only half built.
            PowerPerWavelength = new List<DetailPerWavelengthModel>();

            if (resultService.CurrentResult.OlmMeasurement.OpmResults.Count > 0)
            {
                ShowPower = true;

                var powerMeterThresholdsValidator = new Otdr.Threshold.PowerMeterThresholdsValidator(resultService
                    .CurrentResult.OlmMeasurement.Thresholds.Opm);
                // The second argument tells the filter whether any OPM result carries a PON
                // standard other than None.
                var opmFilteredResults = ponStandard.FilterPonResults(resultService.CurrentResult.OlmMeasurement.OpmResults,
                    resultService.CurrentResult.OlmMeasurement.OpmResults.Where(x => x.PonStandard != Otdr.PowerValue.PonStandard.None).Count() > 0);

                foreach (var item in opmFilteredResults)
                {
                    var unit = new DetailPerWavelengthModel();
                    var power = item.Power;

                    // The power is passed to the validator as its string form, together with 0 and
                    // the result's wavelength.
                    unit.TestVerdict = powerMeterThresholdsValidator.ValidatePower(power.ToString(), 0, new Wavelength(item.Wavelength))
                        .ToTestVerdict();
                    unit.TestVerdictWithMode = new AdvisorModeWithVerdict { IsAdvisorMode = false, Verdict = unit.TestVerdict };
                    var val = power.DbmValue;
                    // Negative infinity or an accuracy of MinGreaterThanMax shows the Low text
                    // with no unit. Positive infinity or AccuracyLowerThanNegative shows High. A
                    // NaN value is still formatted, but gets Unit.None.
                    if (double.IsNegativeInfinity(val) || power.Accuracy == ValueAccuracy.MinGreaterThanMax)
                    {
                        unit.Value = Resources.Resources.Low;
                        unit.Unit = Unit.None;
                    }
                    else if (double.IsPositiveInfinity(val) || power.Accuracy == ValueAccuracy.AccuracyLowerThanNegative)
                    {
                        unit.Value = Resources.Resources.High;
                        unit.Unit = Unit.None;
                    }
                    else
                    {
                        unit.Value = power.ToString("N1", null);
                        unit.Unit = double.IsNaN(val)
                            ? Unit.None
                            : Unit.dBm;
                    }

                    unit.Wavelength = new Wavelength(item.Wavelength).ToString("N", null);

                    if (item.PonStandard != Otdr.PowerValue.PonStandard.None)
                    {
                        unit.Title = ponStandard.FormatPonStandard(item.PonStandard);
                    }

                    list.Add(unit);
                }

                PowerPerWavelength = list;
                // Example: two filtered results set HasSecondPowerValue, while one result sets
                // HasSinglePowerValue.
                if (opmFilteredResults.Count > 1)
                {
                    HasSecondPowerValue = true;
                    HasSinglePowerValue = false;
                }
                else
                {
                    HasSinglePowerValue = true;
                    HasSecondPowerValue = false;
                }

                // Uses the unit of the first row that has one. If every row is Low, High or NaN,
                // the unit is None.
                PowerUnit = list.Any(x => x.Unit != Unit.None) ? list.First(x => x.Unit != Unit.None).Unit : Unit.None;
            }
            else
            {
                ShowPower = false;
                PowerPerWavelength.Clear();
                HasSinglePowerValue = false;
                HasSecondPowerValue = false;
                PowerUnit = Unit.None;
            }

            // firstElement is the same object that sits in PowerPerWavelength, so the default
            // Power title also shows on the first row of the list whenever that row has no PON
            // title.
            if (PowerPerWavelength != null)
            {
                var firstElement = PowerPerWavelength.FirstOrDefault();
                if (firstElement != null)
                {
                    if (string.IsNullOrEmpty(firstElement.Title))
                    {
                        firstElement.Title = Resources.Resources.Power;
                    }
                }

                // Reset on every call so that an earlier single row is not kept when there are now
                // several rows or none.
                SingleWavelengthPower = new DetailPerWavelengthModel();

                if (firstElement != null && HasSinglePowerValue && ShowPower)
                {
                    SingleWavelengthPower = firstElement;
                }
            }
        }

        /// <summary>
        /// Does nothing without an OLM measurement. In Onjob mode it pushes a modal state. In other
        /// modes it pushes the page only when the navigation stack is empty or its top page is an
        /// AverageModePage; any other top page leaves navigation unchanged.
        /// </summary>
        private void NavigateToLinkDetailsPage()
        {
            if (resultService.CurrentResult != null && resultService.CurrentResult.OlmMeasurement != null)
            {
                if (appStates.AppMode == ApplicationStates.ApplicationMode.Onjob)
                {
                    appStates.PushModalState(ApplicationStates.ModalPage.LinkDetails);
                    return;
                }

                if (appStates.GetNavigationPage().Navigation.NavigationStack.Count == 0
                    || appStates.GetNavigationPage().Navigation.NavigationStack.Last().GetType() == typeof(AverageModePage))

                {
                    appStates.PushApplicationState(ApplicationStates.Page.LinkDetails);
                }
            }
        }

        internal void GoBack()
        {
            appStates.PopApplicationState();
        }

        /// <summary>
        /// Null-safe: a missing measurement, or one that is not of the "SplitterDetection" type,
        /// gives None.
        /// </summary>
        private static Olx.SpecializedTest GetSpecializedTest(Olm.OlmMeasurement olmMeasurement)
        {
            if (olmMeasurement != null)
            {
                if (olmMeasurement.IsMeasurementType("SplitterDetection"))
                {
                    return Olx.SpecializedTest.SplitterDetection;
                }
            }

            return Olx.SpecializedTest.None;
        }
    }
}
