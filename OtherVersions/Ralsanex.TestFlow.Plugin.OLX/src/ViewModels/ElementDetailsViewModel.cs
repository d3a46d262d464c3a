/*
 * Shows details of the link element selected in the current measurement result: its position, its
 * type, the splitter ratio, and per-wavelength loss and reflectance with test verdicts. Data comes
 * from the off-job result service. The view model hooks the current result's PropertyChanged, so
 * selecting another element recomputes everything through UpdateResults. An
 * OnCurrentMeasureUpdated message hooks the handler again, which covers the case where the result
 * object is replaced. Updates happen only while a device session is open or the app is in on-job
 * mode.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    using Ralsanex.Kernos;
    using Ralsanex.Mvvm;
    using Ralsanex.Olx.DeviceApi;
    using Ralsanex.Olm;
    using Ralsanex.Otdr;
    using Ralsanex.Otdr.Value;
    using Model;
    using System.Linq;
    using Ralsanex.TestFlow.Plugin.OLX.Resources;
    using Interaction;
    using Base;
    using Events;
    using System.Windows.Input;
    using System.ComponentModel;
    using System.Collections.Generic;
    using Services;
    using Easy.MessageHub;
    using Ralsanex.Olx.Core;
    using Ralsanex.Olx.Core.Models;

    public class ElementDetailsViewModel : BaseViewModel
    {
        #region Private Fields

        private readonly IOffJobResultService offJobResultService;
        private readonly IOlxSessionManager olxSessionManager;
        private readonly IDistanceUnitService distanceUnitService;
        private readonly ApplicationStates appStates;

        /// <summary>
        /// Placed before the splitter ratio, so a ratio of 8 displays as "1 : 8".
        /// </summary>
        private const string SPLITTER_RATIO_PREFIX = "1 : ";

        #endregion Private Fields

        #region Public Constructors

        public ElementDetailsViewModel(ApplicationStates appStates, IOlxSessionManager sessionManager,
            IOffJobResultService offJobResultService, IMessageHub messageHub, IDistanceUnitService distanceUnitService) : base(messageHub)
        {
            this.offJobResultService = offJobResultService;
            this.distanceUnitService = distanceUnitService;
            this.appStates = appStates;
            this.olxSessionManager = sessionManager;
            this.OnBackButtonClick = new Xamarin.Forms.Command(this.BackButton_Click);
            // Runs before LossUnit is set. It hooks the current result and fills the detail
            // properties if a result already exists.
            UpdateCurrentMeasure();
            this.LossUnit = Ralsanex.Kernos.Unit.Decibel.ToString();

            this.Subscribe<OnCurrentMeasureUpdated>(this.UpdatedCurrentMeasure);
        }

        private void BackButton_Click(object obj)
        {
           this.appStates.PopModalState();
        }

        private void UpdatedCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
            // Same gate as UpdateCurrentMeasure: it needs an open session or on-job mode, plus a
            // current result.
            if (this.olxSessionManager.CurrentSession != null || this.appStates.AppMode == ApplicationStates.ApplicationMode.Onjob)
            {
                if (this.offJobResultService.CurrentResult != null)
                {
                    UpdateCurrentMeasure();
                }
            }
        }

        #endregion Public Constructors

        #region Public Properties

        public ICommand OnBackButtonClick { get; set; }
        public string ElementDetailsPageTitle => Resources.ElementDetails;

        public LinkElementCore LinkElement { get => Get<LinkElementCore>(); private set => Set(value); }

        public string PositionValue { get => Get<string>(); private set => Set(value); }

        public string PositionUnit { get => Get<string>(); private set => Set(value); }

        public string LossUnit { get => Get<string>(); private set => Set(value); }

        public bool IsREFLAvailable { get => Get<bool>(); private set => Set(value); }

        public LinkElementType LinkElementType { get => Get<LinkElementType>(); private set => Set(value); }

        public LinkElement CurrentElement { get => Get<LinkElement>(); private set => Set(value); }

        public List<DetailPerWavelengthModel> LossPerWavelength { get => Get<List<DetailPerWavelengthModel>>(); private set => Set(value); }

        public List<DetailPerWavelengthModel> REFLPerWavelength { get => Get<List<DetailPerWavelengthModel>>(); private set => Set(value); }

        #endregion Public Properties

        #region Private Method

        private async void DisconnectCurrentSession()
        {
            if (this.olxSessionManager.CurrentSession != null)
            {
                await this.olxSessionManager.CurrentSession.OlxDevice.DisconnectAsync(this.olxSessionManager.CurrentSession.BleDevice);
            }
        }

        private void UpdateCurrentMeasure()
        {
            if (this.olxSessionManager.CurrentSession != null || this.appStates.AppMode == ApplicationStates.ApplicationMode.Onjob)
            {
                if (this.offJobResultService.CurrentResult != null)
                {
                    if (this.offJobResultService.CurrentResult != null)
                    {
                        // Removing the handler before adding it keeps exactly one handler on the
                        // same result, even when this runs again for that result.
                        this.offJobResultService.CurrentResult.PropertyChanged -= CurrentMeasure_PropertyChanged;
                        this.offJobResultService.CurrentResult.PropertyChanged += CurrentMeasure_PropertyChanged;
                    }

                    this.UpdateResults();
                }
            }
        }

        private void CurrentMeasure_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.olxSessionManager.CurrentSession != null || this.appStates.AppMode == ApplicationStates.ApplicationMode.Onjob)
            {
                // Only a change of SelectedLinkElementCore triggers a recompute; other property
                // changes on the result are ignored.
                if (this.offJobResultService.CurrentResult != null && e.PropertyName == nameof(this.offJobResultService.CurrentResult.SelectedLinkElementCore))
                {
                    this.UpdateResults();
                }
            }
        }

        private void UpdateResults()
        {
            // Starts as NaN, so PositionValue is formatted from NaN when no element is selected.
            Distance distance = (Distance)double.NaN;
            // Sets the distance unit on the shared current formatter before any formatting below.
            // The user's unit choice then applies here and to any later use of that formatter.
            OtdrFormatter.CurrentFormatter.DistanceUnit = this.distanceUnitService.CurrentUnit;
            
            var lossPerWavelength = new List<DetailPerWavelengthModel>();
            var reflPerWavelength = new List<DetailPerWavelengthModel>();

            // Cleared on every run and refilled only for a splitter with a non-zero ratio.
            SplitterValue = string.Empty;

            if (this.offJobResultService.CurrentResult != null && this.offJobResultService.CurrentResult.OlmMeasurement != null)
            {
                var item = this.offJobResultService.CurrentResult.SelectedLinkElement;
                // One validator is created per measurement; per-wavelength validators are taken
                // from it inside the loop.
                var validator = ThresholdsValidator.Create(this.offJobResultService.CurrentResult.OlmMeasurement);
                this.LinkElement = this.offJobResultService.CurrentResult.SelectedLinkElementCore;
                if (item != null)
                {
                    distance = new Distance(item.Position);
                    this.LinkElementType = item.Type;
                    // Reflectance applies to every element type except reflector, fiber and
                    // undefined; for example, a splitter shows it.
                    this.IsREFLAvailable = this.LinkElementType != LinkElementType.Reflector &&
                        this.LinkElementType != LinkElementType.Fiber &&
                        this.LinkElementType != LinkElementType.Undefined;
                    this.CurrentElement = item;
                }
                if (this.offJobResultService.CurrentResult.SelectedLinkElement != null)
                {
                    // Each physical event produces one loss row and one reflectance row for its
                    // wavelength, each with its own verdict.
                    foreach (var physicalEvent in this.offJobResultService.CurrentResult.SelectedLinkElement.PhysicalEvents)
                    {
                        var currentValidator = validator.GetValidator(physicalEvent.Wavelength);
                        var lossTestVerdict = currentValidator.ValidateLoss(item, physicalEvent.PhysicalEvent.Loss).ToTestVerdict();
                        // The reflectance check is told whether the event carries the intrinsic
                        // two-point reflectance status flag.
                        var reflTestVerdict = currentValidator.ValidateReflectance(item, physicalEvent.PhysicalEvent.Reflectance, physicalEvent.PhysicalEvent.Status.HasFlag(Ralsanex.Otdr.Value.PhysicalEventStatus.intrinsicTwoPointReflectance)).ToTestVerdict();
                        var wavelength = OtdrFormatter.CurrentFormatter.FormatWavelength(physicalEvent.Wavelength, false);
                        // Both values are wrapped together with the event status before being
                        // formatted through the shared formatter.
                        var loss = new Loss(physicalEvent.PhysicalEvent.Loss, physicalEvent.PhysicalEvent.Status).ToString("G2", OtdrFormatter.CurrentFormatter);
                        var refl = new Reflectance(physicalEvent.PhysicalEvent.Reflectance, physicalEvent.PhysicalEvent.Status).ToString("G1", OtdrFormatter.CurrentFormatter);
                        lossPerWavelength.Add(new DetailPerWavelengthModel { Wavelength = wavelength, Value = loss, Unit = Unit.Decibel, TestVerdict = lossTestVerdict });
                        reflPerWavelength.Add(new DetailPerWavelengthModel { Wavelength = wavelength, Value = refl, Unit = Unit.Decibel, TestVerdict = reflTestVerdict });
                    }
                    // The lists are replaced rather than edited and are ordered by the formatted
                    // wavelength. When no element is selected, they keep their previous contents.
                    this.LossPerWavelength = lossPerWavelength.OrderBy(model => model.Wavelength).ToList();
                    this.REFLPerWavelength = reflPerWavelength.OrderBy(model => model.Wavelength).ToList();
                    if (item != null && this.LinkElementType == LinkElementType.Splitter && item.SplitterRatio != 0)
                    {
                        SplitterValue = SPLITTER_RATIO_PREFIX + item.SplitterRatio; 
                    }
                }
            }
            else
            {
                // Without a result or measurement, only LinkElement is cleared; the other detail
                // properties keep whatever the last run set.
                this.LinkElement = null;
            }

            // The formatter returns the unit it chose through the out parameter, and that unit is
            // appended after a space.
            this.PositionValue = distance.ToString("W5", null, out Unit unit) + " " + unit.ToString();
        }

        /// <summary>
        /// Pops the application state stack, whereas the back button command pops the modal state.
        /// </summary>
        public void GoBack()
        {
            this.appStates.PopApplicationState();
        }
        #endregion

        public string SplitterValue { get => Get<string>(); private set => Set(value); }
        public string DoneText => Resources.Done;
        public string LossText { get; } = Resources.LossText;
        public string ReflText { get; } = Resources.ReflText;

    }
}
