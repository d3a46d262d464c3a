/*
 * Shows one stored link measurement on the link details page. UpdateLinkDetails reads the current
 * result from the result service and walks its link results. For each link it builds formatted
 * loss, ORL and cumulated loss rows, each with a threshold verdict. It then calls
 * UpdateDemarcationValues and UpdatePowerValues to fill the demarcation distance and the optical
 * power readings. The constructor fills everything once, and the update runs again on each
 * OnCurrentMeasureUpdated message while both a session and a result exist. Bound values go through
 * the base class Get and Set helpers, and number and distance formatting comes from the shared
 * OtdrFormatter.CurrentFormatter.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using Easy.MessageHub;
    using Microsoft.AppCenter.Crashes;
    using Ralsanex.Kernos;
    using Ralsanex.Kernos.Threshold;
    using Ralsanex.Olm;
    using Ralsanex.Olx.Core;
    using Ralsanex.Olx.Core.Models;
    using Ralsanex.Olx.DeviceApi;
    using Ralsanex.Otdr;
    using Ralsanex.Otdr.PowerValue;
    using Ralsanex.Otdr.Threshold;
    using Ralsanex.Otdr.Value;
    using Ralsanex.TestFlow.Plugin.OLX.Events;
    using Ralsanex.TestFlow.Plugin.OLX.Extensions;
    using Ralsanex.TestFlow.Plugin.OLX.Interaction;
    using Ralsanex.TestFlow.Plugin.OLX.Model;
    using Ralsanex.TestFlow.Plugin.OLX.Services;
    using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
    using Xamarin.Forms;

    /// <summary>
    /// Link Details Page Model
    /// </summary>
    public class LinkDetailsPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Readonly deice instances
        /// </summary>
        private readonly IOffJobResultService resultService;
        /// <summary>
        /// Only used to check that a session exists and to reach its device and BLE device.
        /// </summary>
        private readonly IOlxSessionManager olxSessionManager;
        private readonly IDeviceService deviceService;
        /// <summary>
        /// Supplies the distance unit that UpdateDemarcationValues writes into the shared formatter
        /// before it formats the demarcation distance.
        /// </summary>
        private readonly IDistanceUnitService distanceUnitService;
        /// <summary>
        /// Used for navigation: the back command pops a modal state, while GoBack pops an
        /// application state.
        /// </summary>
        private readonly ApplicationStates appStates;

        /// <summary>
        /// Done Text
        /// </summary>
        public string DoneText => Resources.Resources.Done;

        /// <summary>
        /// Link Details Page Title
        /// </summary>
        public string LinkDetailsPageTitle => Resources.Resources.LinkDetails;

        /// <summary>
        /// LengthTestVerdict Text
        /// </summary>
        public TestVerdict LengthTestVerdict
        {
            get => this.Get<TestVerdict>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Length Test Value
        /// </summary>
        public string LengthValue
        {
            get => this.Get<string>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Length Test Unit
        /// </summary>
        public string LengthUnit
        {
            get => this.Get<string>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Test Record Date and Hour
        /// </summary>
        public DateTime TestRecordTimeStamp
        {
            get => this.Get<DateTime>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Test Record Name
        /// </summary>
        public string TestRecordName
        {
            get => this.Get<string>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Power values per wavelength
        /// </summary>
        public List<DetailPerWavelengthModel> PowerPerWavelength
        {
            get => this.Get<List<DetailPerWavelengthModel>>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Loss values per wavelength
        /// </summary>
        public List<DetailPerWavelengthModel> LossPerWavelength
        {
            get => this.Get<List<DetailPerWavelengthModel>>();
            private set => this.Set(value);
        }

        /// <summary>
        /// ORL Values per Wavelength
        /// </summary>
        public List<DetailPerWavelengthModel> ORLPerWavelength
        {
            get => this.Get<List<DetailPerWavelengthModel>>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Demarcation Section Loss Values per Wavelength
        /// </summary>
        public List<DetailPerWavelengthModel> DemarcationSectionLossPerWavelength
        {
            get => this.Get<List<DetailPerWavelengthModel>>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Launch Text
        /// </summary>
        public string LaunchText { get; } = Resources.Resources.Launch;

        /// <summary>
        /// Launch Cable Distance
        /// </summary>
        public string LaunchCableDistance
        {
            get => this.Get<string>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Launch Cable Distance Unit
        /// </summary>
        public string LaunchCableUnit
        {
            get => this.Get<string>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Receive Text
        /// </summary>
        public string ReceiveText { get; } = Resources.Resources.Receive;

        /// <summary>
        /// Receive Cable Distance
        /// </summary>
        public string RecieveCableDistance
        {
            get => this.Get<string>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Receive Cable Distance Unit
        /// </summary>
        public string RecieveCableUnit
        {
            get => this.Get<string>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Loss Text
        /// </summary>
        public string LossText { get; } = Resources.Resources.LossText;

        /// <summary>
        /// Loss Advisor Rate Value
        /// </summary>
        public double? LossAdvisorRating
        {
            // Five-star value converted from the lowest loss advisor rating among the links, or
            // from 0 when no link has a rating.
            get => this.Get<double?>();
            private set => this.Set(value);
        }

        /// <summary>
        /// ORL Text
        /// </summary>
        public string OrlText { get; } = Resources.Resources.Orl;

        /// <summary>
        /// ORL Advisor Rate Value
        /// </summary>
        public double? OrlAdvisorRating
        {
            get => this.Get<double?>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Flag for checking Advisory mode running
        /// </summary>
        public bool IsSupportAdvisoryMode
        {
            get => this.Get<bool>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Flag for checking advisory mode has score or not
        /// </summary>
        public bool IsStarImageVisible
        {
            // True only when advisory mode is supported and the test record's own rating converts
            // to a non-null five-star value.
            get => this.Get<bool>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Back Button Action
        /// </summary>
        public ICommand OnBackButtonClick
        {
            get;
            set;
        }

        /// <summary>
        /// Test Cords Text
        /// </summary>
        public string TestCordsText { get; } = Resources.Resources.TestCords;

        /// <summary>
        /// Loss At Distance
        /// </summary>
        public string LossAtDistance
        {
            get => this.Get<string>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Is Displaying Demarcation Section 
        /// </summary>
        public bool DisplayDemarcationSection
        {
            // Copied from the Applicable flag of the first OTDR cumulated loss threshold, and
            // false when that threshold is missing.
            get => this.Get<bool>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Is displaying Power values
        /// </summary>
        public bool DisplayPower
        {
            get => this.Get<bool>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Power Unit
        /// </summary>
        public Unit PowerUnit
        {
            get => this.Get<Unit>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Power Text
        /// </summary>
        public string PowerText { get; } = Resources.Resources.Power;

        /// <summary>
        /// Demarcation Section Distance
        /// </summary>
        public string DemarcationSectionDistance
        {
            get => this.Get<string>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Minumum Text
        /// </summary>
        public string MinimumText { get; } = Resources.Resources.Minimum;

        /// <summary>
        /// First Power Reading Values
        /// </summary>
        public DetailPerWavelengthModel FirstPowerReading
        {
            get => this.Get<DetailPerWavelengthModel>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Maximum Text
        /// </summary>
        public string MaximumText { get; } = Resources.Resources.Maximum;

        /// <summary>
        /// Second Power Reading Values
        /// </summary>
        public DetailPerWavelengthModel SecondPowerReading
        {
            get => this.Get<DetailPerWavelengthModel>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Does second power measurement
        /// </summary>
        public bool HasSecondPowerValue
        {
            // True when the filtered power results hold more than one entry; this is what lets
            // SecondPowerReading safely read index 1.
            get => this.Get<bool>();
            private set => this.Set(value);
        }

        /// <summary>
        /// Maximum Unit Text
        /// </summary>
        public string MaximumWithUnitText { get; } = Resources.Resources.MaximumWithUnit;

        /// <summary>
        /// Minimum Unit Text
        /// </summary>
        public string MinimumWithUnitText { get; } = Resources.Resources.MinimumWithUnit;

        /// <summary>
        /// Power Threshold Headline Text
        /// </summary>
        public string PowerThresholdText { get; } = Resources.Resources.PowerThresholds;

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="appStates">State Machine</param>
        /// <param name="olxSessionManager">Session Manager</param>
        /// <param name="resultService">Result Service</param>
        /// <param name="messageHub">Message Hub Manager</param>
        /// <param name="distanceUnitService">Distance Unit Service</param>
        /// <param name="deviceService">Device Service</param>
        public LinkDetailsPageViewModel(ApplicationStates appStates, IOlxSessionManager olxSessionManager, IOffJobResultService resultService, IMessageHub messageHub, IDistanceUnitService distanceUnitService, IDeviceService deviceService)
            : base(messageHub)
        {
            // Dependencies are stored before UpdateLinkDetails runs, because the update reads the
            // result service, the distance unit service and the app states.
            this.deviceService = deviceService;
            this.appStates = appStates;
            this.resultService = resultService;
            this.distanceUnitService = distanceUnitService;
            this.olxSessionManager = olxSessionManager;

            this.OnBackButtonClick = new Command(this.BackButton_Click);
            // The power list and both readings are created before the first update. When there are
            // no OPM results, UpdatePowerValues calls Clear on the existing list, so that list
            // must not be null. If no result is loaded, the view still gets non-null objects.
            this.PowerPerWavelength = new List<DetailPerWavelengthModel>();
            this.FirstPowerReading = new DetailPerWavelengthModel();
            this.SecondPowerReading = new DetailPerWavelengthModel();

            // The first fill happens in the constructor, so the page shows data as soon as the
            // view model exists.
            this.UpdateLinkDetails();

            // Later measurement updates refill the page through UpdatedCurrentMeasure.
            this.Subscribe<OnCurrentMeasureUpdated>(this.UpdatedCurrentMeasure);
        }

        /// <summary>
        /// Back Button Click
        /// </summary>
        private void BackButton_Click()
        {
            // Leaves the page by popping the modal state; GoBack pops an application state
            // instead.
            this.appStates.PopModalState();
        }

        /// <summary>
        /// Updated Current Measure
        /// </summary>
        /// <param name="obj">measure update event</param>
        private void UpdatedCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
            // The refresh is skipped when either the session or the current result is missing, so
            // the page keeps its last values.
            if (this.olxSessionManager.CurrentSession != null && this.resultService.CurrentResult != null)
            {
                this.UpdateLinkDetails();
            }
        }

        /// <summary>
        /// Disconnect Current Session
        /// </summary>
        private async void DisconnectCurrentSession()
        {
            // When no session is open this does nothing; otherwise the session's device is asked
            // to disconnect from the session's BLE device.
            if (this.olxSessionManager.CurrentSession != null)
            {
                await this.olxSessionManager.CurrentSession.OlxDevice
                    .DisconnectAsync(this.olxSessionManager.CurrentSession.BleDevice);
            }
        }

        /// <summary>
        /// Update Link Details
        /// </summary>
        private void UpdateLinkDetails()
        {
            // Loss and Orl are assigned from double.NaN here. Each link overwrites them, so after
            // the loop they hold the last link's values.
            Loss maxValueOfLoss = double.NaN;
            Orl orl = double.NaN;
            // The two ratings stay null until a link is seen, which is how the loop below knows it
            // is looking at the first link.
            int? maxLossAdvisorRating = null;
            int? maxOrlAdvisorRating = null;

            var orlPerWavelength = new List<DetailPerWavelengthModel>();
            var powerPerWavelength = new List<DetailPerWavelengthModel>();
            var cumulativeLossPerWavelength = new List<DetailPerWavelengthModel>();

            // Any exception during the update is passed to Crashes.TrackError and swallowed.
            // Properties set before the failure keep their new values, while properties that had
            // not been reached keep their old ones.
            try
            {
                // Without a current result or an OLM measurement, nothing is updated, including
                // the demarcation and power values.
                if (this.resultService.CurrentResult != null && this.resultService.CurrentResult.OlmMeasurement != null)
                {
                    var linkResultCollection = this.resultService.CurrentResult.OlmMeasurement.LinkResults;
                    // The validator is built once from the whole measurement, and a per-wavelength
                    // validator is taken from it inside the loop.
                    var thresholdsValidator = ThresholdsValidator.Create(this.resultService.CurrentResult.OlmMeasurement);
                    var advisoryModeExtensions = new AdvisoryModeExtensions();
                    // This converted record-level rating is only used to decide whether the star
                    // image is visible.
                    var advisorRateValue = OlmMeasurement.ConvertAdvisorRatingToFiveStarRating(this.resultService.CurrentResult.TestRecord.AdvisorRating);
                    this.IsSupportAdvisoryMode = advisoryModeExtensions.IsSupportAdvisoryMode(this.resultService.CurrentResult.TestRecord);
                    this.IsStarImageVisible = this.IsSupportAdvisoryMode && (advisorRateValue != null) ? true : false;

                    foreach (var item in linkResultCollection)
                    {
                        // Keeps the smallest rating seen. For example, links rated 3, 1 and 2
                        // leave 1 here. The null check lets the first link always set the value.
                        if (maxLossAdvisorRating == null || item.LossAdvisorRating < maxLossAdvisorRating)
                        {
                            maxLossAdvisorRating = item.LossAdvisorRating;
                        }

                        // Same rule as for loss: the lowest ORL rating across all links is kept.
                        if (maxOrlAdvisorRating == null || item.OrlAdvisorRating < maxOrlAdvisorRating)
                        {
                            maxOrlAdvisorRating = item.OrlAdvisorRating;
                        }

                        // The record name is set inside the loop, so it only changes when there is
                        // at least one link result.
                        this.TestRecordName = this.resultService.CurrentResult.TestRecord.Name;
                        maxValueOfLoss = new Loss(item.Loss, item.LossAccuracy);
                        orl = new Orl(item.Orl, item.OrlAccuracy);
                        var csm = new Loss(item.CumulatedLoss, item.CumulatedLossAccuracy);
                        var itemThresholdValidator = thresholdsValidator.GetValidator(item.Wavelength);
                        // Each per-wavelength validator gets its own clone of the shared
                        // formatter, copied with whatever distance unit it held at that moment.
                        // UpdateDemarcationValues sets the unit only after this loop.
                        itemThresholdValidator.OtdrFormatter = OtdrFormatter.CurrentFormatter.Clone() as OtdrFormatter;

                        // Loss and ORL are validated from the raw link values, while cumulated
                        // loss is validated through the Loss object built from its value and
                        // accuracy.
                        var lossTestVerdict = itemThresholdValidator.ValidateLinkLoss(item.Loss).ToTestVerdict();
                        var orlTestVerdict = itemThresholdValidator.ValidateLinkOrl(item.Orl).ToTestVerdict();
                        var cumulatedLossTestVerdict = itemThresholdValidator.ValidateCumulatedLoss(csm).ToTestVerdict();
                        var wavelength = OtdrFormatter.CurrentFormatter.FormatWavelength(item.Wavelength, false);
                        // All three values are formatted with the same "G1" format and the shared
                        // current formatter.
                        var loss = maxValueOfLoss.ToString("G1", OtdrFormatter.CurrentFormatter);
                        var orlValue = orl.ToString("G1", OtdrFormatter.CurrentFormatter);
                        var cumulatedLoss = csm.ToString("G1", OtdrFormatter.CurrentFormatter);

                        // The list named orlPerWavelength collects the link loss value and loss
                        // verdict, and it becomes LossPerWavelength after sorting.
                        orlPerWavelength.Add(new DetailPerWavelengthModel
                        {
                            Wavelength = wavelength,
                            Value = loss,
                            Unit = Unit.dB,
                            TestVerdict = lossTestVerdict,
                            TestVerdictWithMode = new AdvisorModeWithVerdict
                            {
                                IsAdvisorMode = this.IsSupportAdvisoryMode,
                                Verdict = lossTestVerdict,
                            },
                        });

                        // The list named powerPerWavelength collects the link ORL value and ORL
                        // verdict, and it becomes ORLPerWavelength after sorting.
                        powerPerWavelength.Add(new DetailPerWavelengthModel
                        {
                            Wavelength = wavelength,
                            Value = orlValue,
                            Unit = Unit.dB,
                            TestVerdict = orlTestVerdict,
                            TestVerdictWithMode = new AdvisorModeWithVerdict
                            {
                                IsAdvisorMode = this.IsSupportAdvisoryMode,
                                Verdict = orlTestVerdict,
                            },
                        });

                        // Cumulated loss rows become DemarcationSectionLossPerWavelength after
                        // sorting.
                        cumulativeLossPerWavelength.Add(new DetailPerWavelengthModel
                        {
                            Wavelength = wavelength,
                            Value = cumulatedLoss,
                            Unit = Unit.dB,
                            TestVerdict = cumulatedLossTestVerdict,
                            TestVerdictWithMode = new AdvisorModeWithVerdict
                            {
                                IsAdvisorMode = this.IsSupportAdvisoryMode,
                                Verdict = cumulatedLossTestVerdict,
                            },
                        });
                    }

                    // Both helpers read CurrentResult.OlmMeasurement without null checks, so they
                    // must only run inside this guarded branch. They also run inside the try, so
                    // their exceptions are reported too.
                    this.UpdateDemarcationValues();
                    this.UpdatePowerValues();

                    // A missing rating, which happens when there are no link results, becomes 0
                    // before the five-star conversion.
                    var maxLoss = !maxLossAdvisorRating.HasValue ? 0 : Convert.ToInt32(maxLossAdvisorRating);
                    var maxOrl = !maxOrlAdvisorRating.HasValue ? 0 : Convert.ToInt32(maxOrlAdvisorRating);

                    // Rows are ordered by the Wavelength text produced by FormatWavelength, and
                    // new lists replace the bound properties.
                    this.LossPerWavelength = orlPerWavelength.OrderBy(item => item.Wavelength).ToList();
                    this.ORLPerWavelength = powerPerWavelength.OrderBy(item => item.Wavelength).ToList();
                    this.DemarcationSectionLossPerWavelength = cumulativeLossPerWavelength.OrderBy(item => item.Wavelength).ToList();
                    this.LossAdvisorRating = OlmMeasurement.ConvertAdvisorRatingToFiveStarRating(maxLoss);
                    this.OrlAdvisorRating = OlmMeasurement.ConvertAdvisorRatingToFiveStarRating(maxOrl);
                }
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
            }
        }

        /// <summary>
        /// Update Demarcation Details
        /// </summary>
        private void UpdateDemarcationValues()
        {
            // The shared formatter's distance unit is set before any distance is formatted below.
            OtdrFormatter.CurrentFormatter.DistanceUnit = this.distanceUnitService.CurrentUnit;

            // The three checks short-circuit in order, so an empty OTDR threshold list or a null
            // entry never gets indexed or dereferenced. Only the first OTDR threshold entry is
            // consulted.
            if (this.resultService.CurrentResult.OlmMeasurement.Thresholds.Otdr.Count > 0 &&
                this.resultService.CurrentResult.OlmMeasurement.Thresholds.Otdr[0] != null &&
                this.resultService.CurrentResult.OlmMeasurement.Thresholds.Otdr[0].CumulatedLoss != null)
            {
                this.DisplayDemarcationSection = this.resultService.CurrentResult.OlmMeasurement.Thresholds.Otdr[0].CumulatedLoss.Applicable;

                var linkLength = this.resultService.CurrentResult.OlmMeasurement.LinkLength;
                // The first link's own distance is preferred, and the measurement-wide distance is
                // used when there is no link result or that distance is NaN.
                var cumulativeLossDistance = !this.resultService.CurrentResult.OlmMeasurement.LinkResults.Any() || double.IsNaN(this.resultService.CurrentResult.OlmMeasurement.LinkResults[0].CumulatedLossDistance) ? this.resultService.CurrentResult.OlmMeasurement.CumulatedLossDistance : this.resultService.CurrentResult.OlmMeasurement.LinkResults[0].CumulatedLossDistance;
                // The link length accuracy is used for the demarcation distance in both branches
                // below.
                var linkLengthAccuracy = this.resultService.CurrentResult.OlmMeasurement.LinkLengthAccuracy;

                // When a shorter link is allowed, the smaller of the link length and the cumulated
                // loss distance is shown. For example, a link length of 800 and a distance of 1000
                // gives 800.
                if (this.resultService.CurrentResult.OlmMeasurement.CumulatedLossAllowShorterLink)
                {
                    this.DemarcationSectionDistance = new Distance(Math.Min(linkLength, cumulativeLossDistance), linkLengthAccuracy).ToString("S3");
                }
                else
                {
                    this.DemarcationSectionDistance = new Distance(cumulativeLossDistance, linkLengthAccuracy).ToString("S3");
                }

                // The distance is always computed, but the loss-at-distance label is only filled
                // when the section is displayed.
                if (this.DisplayDemarcationSection)
                {
                    // The resource text is used as a format string, and the demarcation distance
                    // is inserted into it.
                    this.LossAtDistance = string.Format(Resources.Resources.LossAtDistance, this.DemarcationSectionDistance);
                }
                else
                {
                    this.LossAtDistance = string.Empty;
                }
            }
            else
            {
                // Without a usable cumulated loss threshold, the section is hidden and both texts
                // are cleared.
                this.DisplayDemarcationSection = false;
                this.DemarcationSectionDistance = string.Empty;
                this.LossAtDistance = string.Empty;
            }
        }

        /// <summary>
        /// Update Power Details
        /// </summary>
        private void UpdatePowerValues()
        {
            // Power is displayed when the measurement has at least one OPM result, even if
            // filtering later leaves none.
            if (this.resultService.CurrentResult.OlmMeasurement.OpmResults.Count > 0)
            {
                this.DisplayPower = true;

                var ponService = new PonStandardExtension();
                var validator = new PowerMeterThresholdsValidator(this.resultService.CurrentResult.OlmMeasurement.Thresholds.Opm);
                // The filter gets true when any OPM result has a PON standard other than None.
                var filteredResults = ponService.FilterPonResults(this.resultService.CurrentResult.OlmMeasurement.OpmResults, this.resultService.CurrentResult.OlmMeasurement.OpmResults.Where(x => x.PonStandard != PonStandard.None).Count() > 0);
                // A new list is filled and assigned at the end, so the bound property changes in
                // one step.
                var powerReadings = new List<DetailPerWavelengthModel>();

                foreach (var item in filteredResults)
                {
                    Wavelength wavelength = new Wavelength(item.Wavelength);
                    var wavelengthStr = wavelength.ToString("N");
                    // Each threshold text stays at the Disabled resource unless its threshold is
                    // applicable.
                    var minThreshold = Resources.Resources.Disabled;
                    var maxThreshold = Resources.Resources.Disabled;
                    // Thresholds are looked up by this result's wavelength, and the fail value
                    // becomes the displayed limit.
                    ThresholdValue minValue = this.resultService.CurrentResult.OlmMeasurement.Thresholds.Opm.FindByWavelength(item.Wavelength).MinimumPower;
                    ThresholdValue maxValue = this.resultService.CurrentResult.OlmMeasurement.Thresholds.Opm.FindByWavelength(item.Wavelength).MaximumPower;

                    if (minValue.Applicable)
                    {
                        Power value = new Power(minValue.Fail);
                        // The "N2" format is used when more than one filtered result is shown, and
                        // "U2" when there is a single one.
                        minThreshold = value.ToString(filteredResults.Count > 1 ? "N2" : "U2");
                    }

                    if (maxValue.Applicable)
                    {
                        Power value = new Power(maxValue.Fail);
                        maxThreshold = value.ToString(filteredResults.Count > 1 ? "N2" : "U2");
                    }

                    var power = item.Power;
                    var powerDbM = power.DbmValue;
                    var testVerdict = TestVerdict.NotTested;
                    var unit = Unit.None;
                    string powerValue;

                    // Power below range, either negative infinity or SubMin accuracy, shows the
                    // Low text with no unit.
                    if (double.IsNegativeInfinity(powerDbM) || power.Accuracy == ValueAccuracy.SubMin)
                    {
                        powerValue = Resources.Resources.Low;
                        unit = Unit.None;
                    }
                    else if (double.IsPositiveInfinity(powerDbM) || power.Accuracy == ValueAccuracy.OverMax)
                    {
                        powerValue = Resources.Resources.High;
                        unit = Unit.None;
                    }
                    else
                    {
                        powerValue = power.ToString();

                        // A NaN power still shows its own text, but without the dBm unit.
                        if (double.IsNaN(powerDbM))
                        {
                            unit = Unit.None;
                        }
                        else
                        {
                            unit = Unit.dBm;
                        }
                    }

                    // The verdict is always computed from the power's text with 0 and this
                    // wavelength, whichever display branch was taken above.
                    testVerdict = validator.ValidatePower(power.ToString(), 0, new Wavelength(item.Wavelength)).ToTestVerdict();

                    // Power rows keep the filtered order and are not sorted. The advisor flag is
                    // always false for power rows.
                    powerReadings.Add(new DetailPerWavelengthModel
                    {
                        Wavelength = wavelengthStr,
                        Value = powerValue,
                        Unit = unit,
                        TestVerdict = testVerdict,
                        Title = ponService.FormatPonStandard(item.PonStandard),
                        TestVerdictWithMode = new AdvisorModeWithVerdict
                        {
                            IsAdvisorMode = false,
                            Verdict = testVerdict,
                        },
                        MinThreshold = minThreshold,
                        MaxThreshold = maxThreshold,
                    });
                }

                this.PowerPerWavelength = powerReadings;
                // A second reading exists only when at least two filtered results were found.
                this.HasSecondPowerValue = filteredResults.Count > 1;
            }
            else
            {
                this.DisplayPower = false;
                // The existing list is emptied in place rather than replaced.
                this.PowerPerWavelength.Clear();
                this.HasSecondPowerValue = false;
            }

            // Both readings are reset on every call so that stale readings from an earlier
            // measurement do not remain.
            this.FirstPowerReading = new DetailPerWavelengthModel();
            this.SecondPowerReading = new DetailPerWavelengthModel();

            if (this.PowerPerWavelength != null && this.DisplayPower)
            {
                // FirstOrDefault gives null when filtering left no power rows.
                this.FirstPowerReading = this.PowerPerWavelength.FirstOrDefault();

                if (this.HasSecondPowerValue)
                {
                    // Index 1 exists here because HasSecondPowerValue was set from a count greater
                    // than one.
                    this.SecondPowerReading = this.PowerPerWavelength[1];
                }
            }
        }

        /// <summary>
        /// Go Back
        /// </summary>
        public void GoBack()
        {
            // Pops an application state, unlike the back command, which pops a modal state.
            this.appStates.PopApplicationState();
        }
    }
}
