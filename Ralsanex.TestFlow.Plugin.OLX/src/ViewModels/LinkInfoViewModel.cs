/*
 * Turns the current result from the off-job result service into display strings and verdicts for
 * link length, worst loss and worst ORL, and opens the link details page. The constructor
 * subscribes to measurement and distance-unit update messages and then computes once. Each of
 * these paths ends in the single UpdateResults method, which sets every bound property. That
 * method sets the distance unit on OtdrFormatter.CurrentFormatter before any value is formatted.
 * Navigation goes through the shared ApplicationStates: a modal state on-job, and a page state
 * otherwise.
 */
using System.Linq;
using System.Windows.Input;
using Easy.MessageHub;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Otdr;
using Ralsanex.Otdr.Value;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Xamarin.Forms;
using Orl = Ralsanex.Otdr.Value.Orl;
using OlmMeasurement = Ralsanex.Olm.OlmMeasurement;
using LinkResult = Ralsanex.Olm.LinkResult;
using ThresholdsValidator = Ralsanex.Olm.ThresholdsValidator;
using MeasurementType = Ralsanex.Olx.Core.Models.MeasurementType;
using TestVerdict = Ralsanex.Olx.Core.Models.TestVerdict;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class LinkInfoViewModel : Base.BaseViewModel
    {
        #region FIELDS

        private readonly ApplicationStates appStates;
        private readonly Services.IOffJobResultService resultService;
        private readonly Services.IDistanceUnitService distanceUnitService;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Number and unit are kept apart because formatting the length also reports the unit it
        /// chose. Both are set together near the end of UpdateResults.
        /// </summary>
        public string LengthValue { get => Get<string>(); private set => Set(value); }

        public string LengthUnit { get => Get<string>(); private set => Set(value); }

        public TestVerdict LengthTestVerdict { get => Get<TestVerdict>(); private set => Set(value); }
        /// <summary>
        /// Pairs a verdict with the advisory flag. All three pairs are rebuilt at the end of
        /// UpdateResults, after both inputs have their final values for that run.
        /// </summary>
        public AdvisorModeWithVerdict LengthTestVerdictWithMode { get => Get<AdvisorModeWithVerdict>(); private set => Set(value); }

        public string LossValue { get => Get<string>(); private set => Set(value); }

        public TestVerdict LossTestVerdict { get => Get<TestVerdict>(); private set => Set(value); }
        
        public AdvisorModeWithVerdict LossTestVerdictWithMode { get => Get<AdvisorModeWithVerdict>(); private set => Set(value); }

        public string OrlValue { get => Get<string>(); private set => Set(value); }
        public TestVerdict OrlTestVerdict { get => Get<TestVerdict>(); private set => Set(value); }
        public AdvisorModeWithVerdict OrlTestVerdictWithMode { get => Get<AdvisorModeWithVerdict>(); private set => Set(value); }

        public string SelectedWavelength { get => Get<string>(); private set => Set(value); }

        public TestVerdict TestRecordVerdict { get => Get<TestVerdict>(); private set => Set(value); }

        public string WorstWavelengthForLoss { get => Get<string>(); private set => Set(value); }

        public string WorstWavelengthForOrl { get => Get<string>(); private set => Set(value); }

        public bool IsSupportAdvisoryMode { get => Get<bool>(); private set => Set(value); }

        public bool IsStarImageVisible { get => Get<bool>(); private set => Set(value); }

        /// <summary>
        /// Five-star value converted from the test record's rating. Null hides the star image and,
        /// when advisory mode is supported, sets TestRecordVerdict to None.
        /// </summary>
        public double? AdvisorRating { get => Get<double?>(); private set => Set(value); }

        /// <summary>
        /// Fixed captions, read from the resources once at construction.
        /// </summary>
        public string LengthText { get; } = Resources.Resources.Length;

        public string LossText { get; } = Resources.Resources.LossText;
        
        public string OrlText { get; } = Resources.Resources.Orl;

        public bool ShowLinkView { get => Get<bool>(); private set => Set(value); }

        public ICommand NavigateToLinkDetailsCommand { get; private set; }
        public MeasurementType MeasurementType { get => Get<MeasurementType>(); private set => Set(value); }

        #endregion

        #region CONSTRUCTOR

        public LinkInfoViewModel(
            ApplicationStates appStates,
            Services.IOffJobResultService resultService,
            IMessageHub messageHub,
            Services.IDistanceUnitService distanceUnitService)
            : base(messageHub)
        {
            this.resultService = resultService;
            this.appStates = appStates;
            this.distanceUnitService = distanceUnitService;
            
            NavigateToLinkDetailsCommand = new Command(NavigateToLinkDetailsPage);

            Subscribe<OnCurrentMeasureUpdated>(UpdateCurrentMeasure);
            Subscribe<OnCurrentUnitUpdates>(UpdateCurrentDistanceUnit);

            // Computes once right away, so bound properties hold values before any update message
            // arrives.
            UpdateResults();
        }

        #endregion
        
        #region EVENT HANDLERS

        private void UpdateCurrentDistanceUnit(OnCurrentUnitUpdates obj)
        {
            UpdateResults();
        }

        private void UpdateCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
            UpdateResults();
        }

        #endregion

        #region OTHER METHODS

        /// <summary>
        /// Rebuilds every displayed value from resultService.CurrentResult. The constructor and
        /// both message handlers all end here.
        /// </summary>
        private void UpdateResults()
        {
            // Values start as NaN and stay NaN when there is no result or no OLM measurement. The
            // strings at the end are then formatted from NaN and do not keep the previous result.
            Distance length = (Distance)double.NaN;
            Loss loss = (Loss)double.NaN;
            Wavelength lossWavelength = (Wavelength)double.NaN;
            Orl orl = (Orl)double.NaN;
            Wavelength orlWavelength = (Wavelength)double.NaN;

            // Off-job, the unit is first taken from the test flow handle. In other modes the
            // service's current unit is used as it is.
            if(appStates.AppMode == ApplicationStates.ApplicationMode.Offjob)
            {
                distanceUnitService.SetCurrentUnitFromTfm(appStates.TestFlowHandle);
            }
            OtdrFormatter.CurrentFormatter.DistanceUnit = distanceUnitService.CurrentUnit;

            AdvisoryModeExtensions advisoryModeExtensions = new AdvisoryModeExtensions();

            if (resultService.CurrentResult is var olxCoreMeasure && olxCoreMeasure != null)
            {
                if (olxCoreMeasure.OlmMeasurement != null)
                {
                    // Loss and ORL each come from their own worst link result, and those can be at
                    // different wavelengths. Each one is checked against the threshold validator
                    // for its own wavelength.
                    LinkResult lossResult = olxCoreMeasure.OlmMeasurement.LinkResults.WorstLoss;
                    LinkResult orlResult = olxCoreMeasure.OlmMeasurement.LinkResults.WorstOrl;

                    length = new Distance(olxCoreMeasure.OlmMeasurement.LinkLength, olxCoreMeasure.OlmMeasurement.LinkLengthAccuracy);

                    loss = new Loss(lossResult.Loss, lossResult.LossAccuracy);
                    lossWavelength = (Wavelength)lossResult.Wavelength;

                    orl = new Orl(orlResult.Orl, orlResult.OrlAccuracy);
                    orlWavelength = (Wavelength)orlResult.Wavelength;

                    var thresholdsValidator = ThresholdsValidator.Create(olxCoreMeasure.OlmMeasurement);

                    var lossThresholdValidator = thresholdsValidator.GetValidator(lossResult.Wavelength);
                    this.LossTestVerdict = lossThresholdValidator.ValidateLinkLoss(lossResult.Loss).ToTestVerdict();

                    var orlThresholdValidator = thresholdsValidator.GetValidator(orlResult.Wavelength);
                    this.OrlTestVerdict = orlThresholdValidator.ValidateLinkOrl(orlResult.Orl).ToTestVerdict();

                }
                else
                {
                    // Without an OLM measurement there is no loss or ORL to validate, so both show
                    // no verdict.
                    this.LossTestVerdict = TestVerdict.None;
                    this.OrlTestVerdict = TestVerdict.None;
                }

                this.MeasurementType = olxCoreMeasure.TestRecord.Mode;

                this.LengthTestVerdict = ThresholdsValidator.ValidateLinkLength(olxCoreMeasure.OlmMeasurement).ToTestVerdict();

                IsSupportAdvisoryMode = advisoryModeExtensions.IsSupportAdvisoryMode(olxCoreMeasure.TestRecord);
                // Link values are shown for every measurement mode except Otdr.
                ShowLinkView = MeasurementType != MeasurementType.Otdr;

                AdvisorRating = OlmMeasurement.ConvertAdvisorRatingToFiveStarRating(olxCoreMeasure.TestRecord.AdvisorRating);
                // Example outcomes. With advisory support and a rating, the stars show and the
                // record's verdict is used. With advisory support but no rating, the stars hide
                // and the verdict becomes None. Without advisory support, the record's verdict is
                // used whatever the rating.
                IsStarImageVisible = IsSupportAdvisoryMode && AdvisorRating != null;
                TestRecordVerdict = IsSupportAdvisoryMode && AdvisorRating == null ? TestVerdict.None : olxCoreMeasure.TestRecord.Verdict;
            }
            else
            {
                // With no result only the verdicts are reset. MeasurementType, ShowLinkView,
                // IsSupportAdvisoryMode, AdvisorRating and IsStarImageVisible keep their earlier
                // values.
                TestRecordVerdict = TestVerdict.None;
                LengthTestVerdict = TestVerdict.None;
                LossTestVerdict = TestVerdict.None;
                OrlTestVerdict = TestVerdict.None;
            }

            // The out parameter returns the unit the length was formatted in, which becomes
            // LengthUnit.
            LengthValue = length.ToString(formatCode: "W3", provider: null, out Kernos.Unit lengthUnit);
            LengthUnit = lengthUnit.ToString();

            LossValue = loss.ToString("G1");
            WorstWavelengthForLoss = lossWavelength.ToString("N");

            OrlValue = orl.ToString("G1");
            WorstWavelengthForOrl = orlWavelength.ToString("N");

            LengthTestVerdictWithMode = new AdvisorModeWithVerdict
            {
                IsAdvisorMode = IsSupportAdvisoryMode,
                Verdict = LengthTestVerdict
            };

            OrlTestVerdictWithMode  = new AdvisorModeWithVerdict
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

        /// <summary>
        /// Acts only when the current result has an OLM measurement.
        /// </summary>
        private void NavigateToLinkDetailsPage()
        {
            if (resultService.CurrentResult != null
                && resultService.CurrentResult.OlmMeasurement != null)
            {
                if (appStates.AppMode == ApplicationStates.ApplicationMode.Onjob)
                {
                    appStates.PushModalState(ApplicationStates.ModalPage.LinkDetails);
                }
                else
                {
                    // Off-job, the details page is pushed only when the navigation stack is empty
                    // or the average mode page is on top. A tap while any other page is on top
                    // pushes nothing.
                    if (appStates.GetNavigationPage().Navigation.NavigationStack.Count == 0
                      || appStates.GetNavigationPage().Navigation.NavigationStack.Last().GetType() == typeof(Views.AverageModePage))
                    {
                        appStates.PushApplicationState(ApplicationStates.Page.LinkDetails);
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the current page by popping the application state.
        /// </summary>
        internal void GoBack()
        {
            appStates.PopApplicationState();
        }

        #endregion
    }
}
