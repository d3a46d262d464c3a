/*
 * Shows the details of the link element selected in the current measurement result: its position
 * in the chosen distance unit, its type, and its loss and reflectance per wavelength, each with a
 * pass or fail verdict from the measurement's thresholds. A refresh is triggered by an
 * OnCurrentMeasureUpdated message, or by the current result raising PropertyChanged for
 * SelectedLinkElementCore. Both paths require either an open device session or on-job mode, plus a
 * non-null current result. UpdateCurrentMeasure re-attaches the PropertyChanged handler to
 * whatever result is current, so a replacement result is also observed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Easy.MessageHub;
using Ralsanex.Kernos;
using Ralsanex.Mvvm;
using Ralsanex.Olm;
using Ralsanex.Otdr;
using Ralsanex.Otdr.Value;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using BaseViewModel = Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base.BaseViewModel;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
	public class ElementDetailsViewModel : BaseViewModel
    {
        private readonly IOffJobResultService offJobResultService;
        private readonly IOlxSessionManager olxSessionManager;
        private readonly IDistanceUnitService distanceUnitService;
        private readonly ApplicationStates appStates;

        public string DoneText => Resources.Resources.Done;

        /// <summary>
        /// Resource texts read once when the view model is created.
        /// </summary>
        public string LossText { get; } = Resources.Resources.LossText;
        public string ReflText { get; } = Resources.Resources.ReflText;

        public ElementDetailsViewModel(ApplicationStates appStates, IOlxSessionManager sessionManager, IOffJobResultService offJobResultService, IMessageHub messageHub, IDistanceUnitService distanceUnitService)
			: base(messageHub)
		{
            this.offJobResultService = offJobResultService;
            this.distanceUnitService = distanceUnitService;
            this.appStates = appStates;
            olxSessionManager = sessionManager;

            OnBackButtonClick = new Command(BackButton_Click);
            // Fills the properties from the current result before the subscription starts, so the
            // page shows data immediately if a result already exists.
            UpdateCurrentMeasure();
            LossUnit = Unit.dB.ToString();

            Subscribe<OnCurrentMeasureUpdated>(UpdatedCurrentMeasure);
        }

        private void BackButton_Click(object obj)
        {
            appStates.PopModalState();
        }

        private void UpdatedCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
            // A message is ignored unless a device session is open or the app is on-job, and a
            // result exists.
            if (olxSessionManager.CurrentSession != null || appStates.AppMode == ApplicationStates.ApplicationMode.Onjob)
            {
                if (offJobResultService.CurrentResult != null)
                {
                    UpdateCurrentMeasure();
                }
            }
        }

        public ICommand OnBackButtonClick { get; set; }
        public string ElementDetailsPageTitle => Resources.Resources.ElementDetails;
        public LinkElementCore LinkElement
        {
            get => Get<LinkElementCore>();
            private set => Set(value);
        }

        public string PositionValue
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string PositionUnit
        {
            get => Get<string>();
            private set => Set(value);
        }

		public string LossUnit
		{
			get => Get<string>();
			private set => Set(value);
		}
        public bool IsREFLAvailable
        {
            get => Get<bool>();
            private set => Set(value);
        }
        public LinkElementType LinkElementType
        {
            get => Get<LinkElementType>();
            private set => Set(value);
        }

        public LinkElement CurrentElement
        {
            get => Get<LinkElement>();
            private set => Set(value);
        }
        public List<DetailPerWavelengthModel> LossPerWavelength
        {
            get => Get<List<DetailPerWavelengthModel>>();
            private set => Set(value);
        }
        public List<DetailPerWavelengthModel> REFLPerWavelength
        {
            get => Get<List<DetailPerWavelengthModel>>();
            private set => Set(value);
        }

        private async void DisconnectCurrentSession()
        {
            if (olxSessionManager.CurrentSession != null)
            {
                await olxSessionManager.CurrentSession.OlxDevice.DisconnectAsync(olxSessionManager.CurrentSession.BleDevice);
            }
        }

        private void UpdateCurrentMeasure()
        {
            if (olxSessionManager.CurrentSession != null || appStates.AppMode == ApplicationStates.ApplicationMode.Onjob)
            {
                if (offJobResultService.CurrentResult != null)
                {
                    if (offJobResultService.CurrentResult != null)
                    {
                        // Removing before adding means repeated calls on the same result object
                        // leave exactly one handler attached instead of stacking duplicates.
                        offJobResultService.CurrentResult.PropertyChanged -= CurrentMeasure_PropertyChanged;
                        offJobResultService.CurrentResult.PropertyChanged += CurrentMeasure_PropertyChanged;
                    }

                    UpdateResults();
                }
            }
        }

        private void CurrentMeasure_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (olxSessionManager.CurrentSession != null || appStates.AppMode == ApplicationStates.ApplicationMode.Onjob)
            {
                if (offJobResultService.CurrentResult != null)
                {
                    // Only a change of the selected element triggers a rebuild; all other property
                    // changes on the result are ignored.
                    if (e.PropertyName == nameof(MeasureCore.SelectedLinkElementCore))
                    {
                        UpdateResults();
                    }
                }
            }
        }

        private void UpdateResults()
        {
            // Starts as NaN so that a result without a selected element still produces a position
            // text, formatted from NaN.
            Ralsanex.Otdr.Value.Distance position = (Ralsanex.Otdr.Value.Distance)double.NaN;
            // The shared formatter's distance unit is set before any formatting, so the position
            // and wavelength texts follow the user's current unit choice.
            OtdrFormatter.CurrentFormatter.DistanceUnit = distanceUnitService.CurrentUnit;
            List<DetailPerWavelengthModel> lossPerWavelength = new List<DetailPerWavelengthModel>();
            List<DetailPerWavelengthModel> reflPerWavelength = new List<DetailPerWavelengthModel>();

            if (offJobResultService.CurrentResult != null && offJobResultService.CurrentResult.OlmMeasurement != null)
            {
                LinkElement selectedLinkElement = offJobResultService.CurrentResult.SelectedLinkElement;
                ThresholdsValidator validator = ThresholdsValidator.Create(offJobResultService.CurrentResult.OlmMeasurement);

                LinkElement = offJobResultService.CurrentResult.SelectedLinkElementCore;

                if (selectedLinkElement != null)
                {
                    position = new Ralsanex.Otdr.Value.Distance(selectedLinkElement.Position);
					LinkElementType = selectedLinkElement.Type;
					// Reflectance is shown for every element type except EndFiber and Launch.
					IsREFLAvailable = LinkElementType != LinkElementType.EndFiber
                                                      && LinkElementType != LinkElementType.Launch;
                    CurrentElement = selectedLinkElement;
                }

                // The per-wavelength lists are replaced only when an element is selected;
                // otherwise the lists from the previous update stay bound.
                if (offJobResultService.CurrentResult.SelectedLinkElement != null)
                {
                    // Each physical event yields one loss entry and one reflectance entry, and
                    // both are validated against the thresholds for that event's wavelength.
                    foreach (OlmPhysicalEvent olmPhysicalEvent in offJobResultService.CurrentResult.SelectedLinkElement.PhysicalEvents)
                    {
                        ThresholdsValidator eventValidator = validator.GetValidator(olmPhysicalEvent.Wavelength);
                        TestVerdict lossVerdict = eventValidator.ValidateLoss(selectedLinkElement, olmPhysicalEvent.PhysicalEvent.Loss).ToTestVerdict();
                        // The MissingReflectance status flag is passed separately so the validator
                        // can treat an absent reflectance value differently from a measured one.
                        TestVerdict reflVerdict = eventValidator.ValidateReflectance(selectedLinkElement, olmPhysicalEvent.PhysicalEvent.Reflectance, olmPhysicalEvent.PhysicalEvent.Status.HasFlag(OtdrStatus.MissingReflectance)).ToTestVerdict();
                        string wavelength = OtdrFormatter.CurrentFormatter.FormatWavelength(olmPhysicalEvent.Wavelength);
                        string lossValue = new Loss(olmPhysicalEvent.PhysicalEvent.Loss, olmPhysicalEvent.PhysicalEvent.Status).ToString("G2", OtdrFormatter.CurrentFormatter);
                        string reflValue = new Reflectance(olmPhysicalEvent.PhysicalEvent.Reflectance, olmPhysicalEvent.PhysicalEvent.Status).ToString("G1", OtdrFormatter.CurrentFormatter);

                        lossPerWavelength.Add(new DetailPerWavelengthModel() { Wavelength = wavelength, Value = lossValue, TestVerdict = lossVerdict});
                        reflPerWavelength.Add(new DetailPerWavelengthModel() { Wavelength = wavelength, Value = reflValue, TestVerdict = reflVerdict });
                    }
                    // Sorted by the formatted wavelength text, so the order follows string
                    // comparison rather than numeric value.
                    LossPerWavelength = lossPerWavelength.OrderBy(item => item.Wavelength).ToList();
                    REFLPerWavelength = reflPerWavelength.OrderBy(item => item.Wavelength).ToList();
                }
            }
			else
			{
				// Without a result or measurement only LinkElement is cleared; type, current
				// element and the lists keep their previous values.
				LinkElement = null;
			}
            // The formatter reports the unit it chose through the out parameter, and that unit's
            // name is appended after a space.
            PositionValue = position.ToString("W5", null, out Unit unit) + " " + unit.ToString();
        }

        /// <summary>
        /// Manually go back to the previous page.
        /// </summary>
        public void GoBack()
		{
			// Pops the application state stack, whereas the back button command pops the modal
			// state.
			appStates.PopApplicationState();
		}
	}
}
