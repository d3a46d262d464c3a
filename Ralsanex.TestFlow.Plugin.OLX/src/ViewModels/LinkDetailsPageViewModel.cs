/*
 * Presents the link summary for the current off-job result: per-wavelength loss and ORL rows with
 * their verdicts, plus loss and ORL advisor star ratings. The constructor stores its services and
 * builds the back command. It then fills the properties once through UpdateLinkDetails and
 * subscribes to OnCurrentMeasureUpdated, so later measurement changes can refill them.
 * UpdateLinkDetails reads the result service's current result and the shared OtdrFormatter. It
 * changes no property when there is no current result or no OLM measurement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Ralsanex.Kernos;
using Ralsanex.Olm;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.Otdr;
using Ralsanex.Otdr.Value;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Xamarin.Forms;
using Easy.MessageHub;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    /// <summary>
    /// View model for the LinkDetails page
    /// </summary>
    public class LinkDetailsPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Injected services: resultService supplies the measurement that every refresh reads, and
        /// olxSessionManager both gates refreshes and holds the device connection.
        /// </summary>
        private readonly IOffJobResultService resultService;
        private readonly IOlxSessionManager olxSessionManager;
        private readonly IDeviceService deviceService;
        private readonly ApplicationStates appStates;

        public string LaunchText { get; } = Resources.Resources.Launch;

        public string ReceiveText { get; } = Resources.Resources.Receive;

        public string LossText { get; } = Resources.Resources.LossText;

        public string OrlText { get; } = Resources.Resources.Orl;

        public string TestCordsText { get; } = Resources.Resources.TestCords;

        public string DoneText => Resources.Resources.Done;

        public string LinkDetailsPageTitle => Resources.Resources.LinkDetails;

        public TestVerdict LengthTestVerdict
        {
            get => Get<TestVerdict>();
            private set => Set(value);
        }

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

        public System.DateTime TestRecordTimeStamp
        {
            get => Get<System.DateTime>();
            private set => Set(value);
        }

        public string TestRecordName
        {
            get => Get<string>();
            private set => Set(value);
        }

        public List<DetailPerWavelengthModel> LossPerWavelength
        {
            get => Get<List<DetailPerWavelengthModel>>();
            private set => Set(value);
        }

        public List<DetailPerWavelengthModel> ORLPerWavelength
        {
            get => Get<List<DetailPerWavelengthModel>>();
            private set => Set(value);
        }

        public string LaunchCableDistance
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string LaunchCableUnit
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string RecieveCableDistance
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string RecieveCableUnit
        {
            get => Get<string>();
            private set => Set(value);
        }

        public double? LossAdvisorRating
        {
            get => Get<double?>();
            private set => Set(value);
        }

        public double? OrlAdvisorRating
        {
            get => Get<double?>();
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
        /// Sets the "Back" command
        /// </summary>
        public ICommand OnBackButtonClick { get; set; }

        public LinkDetailsPageViewModel(ApplicationStates appStates, IOlxSessionManager olxSessionManager, IOffJobResultService resultService, IMessageHub messageHub, IDeviceService deviceService)
            : base(messageHub)
        {
            this.deviceService = deviceService;
            this.appStates = appStates;
            this.resultService = resultService;
            this.olxSessionManager = olxSessionManager;

            OnBackButtonClick = new Command(BackButton_Click);

            // The first fill runs before the subscription, so the page starts from whatever result
            // is current at construction, and each later OnCurrentMeasureUpdated message can
            // refresh it.
            UpdateLinkDetails();

            this.Subscribe<OnCurrentMeasureUpdated>(UpdatedCurrentMeasure);

        }

        private void BackButton_Click()
        {
            // Closes the page by popping the modal state, unlike GoBack, which pops the
            // application state.
            appStates.PopModalState();

        }

        private void UpdatedCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
            // A refresh needs both an OLX session and a current result; when either is missing the
            // message is ignored and the page keeps its last values.
            if (olxSessionManager.CurrentSession != null && resultService.CurrentResult != null)
            {
                UpdateLinkDetails();
            }
        }

        /// <summary>
        /// Disconnects the BLE device of the current session through its OLX device; with no
        /// current session it does nothing. Being async void, it returns to its caller before the
        /// disconnect completes.
        /// </summary>
        private async void DisconnectCurrentSession()
        {
            if (olxSessionManager.CurrentSession != null)
            {
                await olxSessionManager.CurrentSession.OlxDevice.DisconnectAsync(olxSessionManager.CurrentSession.BleDevice);
            }
        }

        private void UpdateLinkDetails()
        {
            // NaN placeholders; each pass of the loop replaces them with the current link result's
            // value and accuracy before they are formatted.
            var lossValue = (Loss)double.NaN;
            var orlValue = (Orl)double.NaN;

            // Running minimums of the per-link advisor ratings; null means no link result has been
            // seen yet.
            int? lossAdvisorKey = null, orlAdvisorKey = null;

            var lossModels = new List<DetailPerWavelengthModel>();
            var orlModels = new List<DetailPerWavelengthModel>();
            // Without a result or an OLM measurement nothing below runs, so every property keeps
            // its previous or default value.
            if (resultService.CurrentResult != null && resultService.CurrentResult.OlmMeasurement != null)
            {
                var linkResults = resultService.CurrentResult.OlmMeasurement.LinkResults;
                // One validator is built from the whole measurement; inside the loop it hands out
                // a validator for each link result's wavelength.
                var validator = ThresholdsValidator.Create(resultService.CurrentResult.OlmMeasurement);

                var advisoryModeExtensions = new AdvisoryModeExtensions();
                var lossAdvisorRatingAsFiveStar = OlmMeasurement.ConvertAdvisorRatingToFiveStarRating(resultService.CurrentResult.TestRecord.AdvisorRating);
                IsSupportAdvisoryMode = advisoryModeExtensions.IsSupportAdvisoryMode(resultService.CurrentResult.TestRecord);
                // The star image shows only when the test record supports advisory mode and its
                // overall advisor rating converts to a non-null five-star value.
                IsStarImageVisible = IsSupportAdvisoryMode && lossAdvisorRatingAsFiveStar != null ? true : false;

                foreach (var linkResult in linkResults)
                {
                    // Keeps the lowest rating over all link results, so the worst wavelength
                    // decides the star rating; for ratings 3, 1 and 2 the key ends at 1.
                    if (!lossAdvisorKey.HasValue || linkResult.LossAdvisorRating < lossAdvisorKey)
                        lossAdvisorKey = linkResult.LossAdvisorRating;
                    if (!orlAdvisorKey.HasValue || linkResult.OrlAdvisorRating < orlAdvisorKey)
                        orlAdvisorKey = linkResult.OrlAdvisorRating;

                    // The record name is the same on every pass and is set only inside the loop,
                    // so a measurement with no link results leaves it unchanged.
                    TestRecordName = resultService.CurrentResult.TestRecord.Name;
                    lossValue = new Loss(linkResult.Loss, linkResult.LossAccuracy);
                    orlValue = new Orl(linkResult.Orl, linkResult.OrlAccuracy);

                    var wavelengthValidator = validator.GetValidator(linkResult.Wavelength);

                    // The wavelength validator is given its own clone of the shared current
                    // formatter rather than the shared instance.
                    wavelengthValidator.OtdrFormatter = OtdrFormatter.CurrentFormatter.Clone() as OtdrFormatter;
                    //find the status of loss and orl
                    var lossStatus = wavelengthValidator.ValidateLinkLoss(linkResult.Loss).ToTestVerdict();
                    var orlStatus = wavelengthValidator.ValidateLinkOrl(linkResult.Orl).ToTestVerdict();

                    // The wavelength label is formatted once per link result and used for both the
                    // loss row and the ORL row, so both lists carry the same labels.
                    var lossWavelength = OtdrFormatter.CurrentFormatter.FormatWavelength(linkResult.Wavelength, false);
                    var lossValueWithFormat = lossValue.ToString("G1", OtdrFormatter.CurrentFormatter);
                    var orlValueWithFormat = orlValue.ToString("G1", OtdrFormatter.CurrentFormatter);

                    // Each row carries the verdict twice: on its own and paired with the
                    // advisory-mode flag read before the loop.
                    lossModels.Add(new DetailPerWavelengthModel
                    {
                        Wavelength = lossWavelength,
                        Value = lossValueWithFormat,
                        TestVerdict = lossStatus,
                        TestVerdictWithMode = new AdvisorModeWithVerdict
                        {
                            IsAdvisorMode = IsSupportAdvisoryMode,
                            Verdict = lossStatus,
                        },
                    });
                    orlModels.Add(new DetailPerWavelengthModel
                    {
                        Wavelength = lossWavelength,
                        Value = orlValueWithFormat,
                        TestVerdict = orlStatus,
                        TestVerdictWithMode = new AdvisorModeWithVerdict
                        {
                            IsAdvisorMode = IsSupportAdvisoryMode,
                            Verdict = orlStatus,
                        },
                    });
                }


                // With no link results both keys stay null, and 0 is passed to the five-star
                // conversion for loss and ORL alike.
                int lossAdvisorRatingInt = lossAdvisorKey.HasValue ? System.Convert.ToInt32(lossAdvisorKey) : 0;
                int orlAdvisorRatingInt = orlAdvisorKey.HasValue ? System.Convert.ToInt32(orlAdvisorKey) : 0;

                // Rows are sorted by the formatted wavelength text, so their order follows string
                // comparison of the labels.
                LossPerWavelength = lossModels.OrderBy(item => item.Wavelength).ToList();
                ORLPerWavelength = orlModels.OrderBy(item => item.Wavelength).ToList();
                LossAdvisorRating = OlmMeasurement.ConvertAdvisorRatingToFiveStarRating(lossAdvisorRatingInt);
                OrlAdvisorRating = OlmMeasurement.ConvertAdvisorRatingToFiveStarRating(orlAdvisorRatingInt);
            }

        }

        /// <summary>
        /// Called when a back button is being pressed
        /// </summary>
        public void GoBack()
        {
            appStates.PopApplicationState();
        }
    }
}
