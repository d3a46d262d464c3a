/*
 * Shows the selected link element of the current off-job result: its position, the distances to
 * its neighbours, its loss and reflectance, and whether a previous or next element exists.
 * UpdateResults recomputes all of this. It runs at construction, on OnCurrentMeasureUpdated, on
 * OnCurrentUnitUpdates, and on a SelectedLinkElementCore change of the hooked result. The measure
 * handler moves the PropertyChanged subscription onto the newest result, and unhookCurrentResult
 * holds the way to detach it. After each refresh ReDraw is raised on the main thread so the drawn
 * scheme can repaint.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Ralsanex.Kernos;
using Ralsanex.Olm;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Otdr;
using Ralsanex.Otdr.Value;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Xamarin.Forms;
using Easy.MessageHub;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    /// <summary>
    /// View model for the link element options scheme
    /// </summary>
    public class LinkElementViewModel : BaseViewModel
    {
        private readonly IOffJobResultService offJobResultService;
        private readonly IDistanceUnitService distanceUnitService;
        private readonly ApplicationStates appStates;
        /// <summary>
        /// Detaches CurrentMeasure_PropertyChanged from the result hooked last; null while no
        /// result is hooked.
        /// </summary>
        private Action unhookCurrentResult;

        /// <summary>
        /// Event used to redraw the options scheme
        /// </summary>
        public event RedrawSurface ReDraw;
        /// <summary>
        /// UpdateResults raises this only through BeginInvokeOnMainThread, so handlers run on the
        /// main thread.
        /// </summary>
        public delegate void RedrawSurface();


        /// <summary>
        /// Sets the "Previous element" command
        /// </summary>
        public ICommand PreviousElementCommand { get; }
        /// <summary>
        /// Sets the "Next element" command
        /// </summary>
        public ICommand NextElementCommand { get; }
        /// <summary>
        /// Sets the "Details" command
        /// </summary>
        public ICommand GoToElementDetailsCommand { get; }

        public string LossText => Resources.Resources.LossText;

        public string ReflectanceText => Resources.Resources.ReflectanceText;

        public LinkElementCore LinkElement
        {
            get => Get<LinkElementCore>();
            private set => Set(value);
        }

        public string Position
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string PreviousElementDistance
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string NextElementDistance
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string LossValue
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string LossUnit
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string ReflectanceValue
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string ReflectanceUnit
        {
            get => Get<string>();
            private set => Set(value);
        }

        public bool IsPreviousElementAvailable
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public bool IsNextElementAvailable
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public LinkElementType LinkElementType
        {
            get => Get<LinkElementType>();
            private set => Set(value);
        }

        public LinkElementViewModel(ApplicationStates appStates, IOffJobResultService offJobResultService, IMessageHub messageHub, IDistanceUnitService distanceUnitService)
            : base(messageHub)
        {
            this.offJobResultService = offJobResultService;
            this.appStates = appStates;
            this.distanceUnitService = distanceUnitService;

            PreviousElementCommand = new Command(AskForPreviousElement);
            NextElementCommand = new Command(AskForNextElement);
            GoToElementDetailsCommand = new Command(GoToElementDetailsPage);
            // This first refresh runs before any result is hooked; selection changes reach this
            // view model only after an OnCurrentMeasureUpdated message hooks the current result.
            UpdateResults();
            // The loss and reflectance unit texts are set only here, to the dB unit.
            LossUnit = Unit.dB.ToString();
            ReflectanceUnit = Unit.dB.ToString();

            this.Subscribe<OnCurrentMeasureUpdated>(UpdateCurrentMeasure);
            this.Subscribe<OnCurrentUnitUpdates>(UpdateCurrentDistanceUnit);
        }

        /// <summary>
        /// A distance unit change needs a full refresh because UpdateResults copies the current
        /// unit into the shared formatter before formatting distances.
        /// </summary>
        private void UpdateCurrentDistanceUnit(OnCurrentUnitUpdates obj)
        {
            UpdateResults();
        }

        private void AskForPreviousElement(object arg)
        {
            // Nothing happens without a result, a measurement and an existing previous element.
            if ((offJobResultService.CurrentResult != null) && (offJobResultService.CurrentResult.OlmMeasurement != null) && (offJobResultService.CurrentResult.PreviousElement != null))
            {
                offJobResultService.CurrentResult.SelectPreviousElement();
            }
        }

        private void UpdateCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
            unhookCurrentResult?.Invoke();
            unhookCurrentResult = null;
            var currentResult = offJobResultService.CurrentResult;
            if (currentResult != null)
            {
                // The handler stays on the current result only; the previous result is unhooked
                // before the current one is hooked.
                currentResult.PropertyChanged += CurrentMeasure_PropertyChanged;
                // The closure captures the local currentResult, so it detaches from this result
                // even after the service's CurrentResult has moved on.
                unhookCurrentResult = () => currentResult.PropertyChanged -= CurrentMeasure_PropertyChanged;
            }

            UpdateResults();
        }

        private void AskForNextElement(object arg)
        {
            if ((offJobResultService.CurrentResult != null) && (offJobResultService.CurrentResult.OlmMeasurement != null) && (offJobResultService.CurrentResult.NextElement != null))
            {
                offJobResultService.CurrentResult.SelectNextElement();
            }
        }

        private void GoToElementDetailsPage()
        {
            if (offJobResultService.CurrentResult == null || offJobResultService.CurrentResult.OlmMeasurement == null)
                return;

            // In on-job mode the details open as a modal page with no further check. Otherwise the
            // page is pushed only when the navigation stack is empty or topped by AverageModePage,
            // and only when a link element is selected.
            if (appStates.AppMode == ApplicationStates.ApplicationMode.Onjob)
            {
                appStates.PushModalState(ApplicationStates.ModalPage.ElementDetails);
            }
            else
            {
                if (appStates.GetNavigationPage().Navigation.NavigationStack.Count == 0 ||
                    appStates.GetNavigationPage().Navigation.NavigationStack.Last().GetType() == typeof(Views.AverageModePage))
                {
                    if (offJobResultService.CurrentResult.SelectedLinkElement != null)
                        appStates.PushApplicationState(ApplicationStates.Page.ElementDetails);
                }
            }
        }

        private void CurrentMeasure_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only a change of the selected element core triggers a refresh; every other
                // property change of the result is ignored.
                case "SelectedLinkElementCore":
                    UpdateResults();
                    break;
            }
        }

        private void UpdateResults()
        {

            
            // Every displayed value starts as NaN, so a missing result, element or event flows
            // through the same formatting below.
            var elementPosition = (Distance)double.NaN;
            var previousDistance = (Distance)double.NaN;
            var nextDistance = (Distance)double.NaN;

            // This writes the unit into the shared current formatter, so it affects every later
            // use of that formatter, not just this view model's.
            OtdrFormatter.CurrentFormatter.DistanceUnit = distanceUnitService.CurrentUnit;

            var loss = (Loss)double.NaN;
            var reflectance = (Reflectance)double.NaN;

            // Declared outside the branch because the availability flags at the end read them;
            // without a measurement both stay null.
            LinkElement previousLinkElement = null, nextLinkElement = null;
            if (offJobResultService.CurrentResult != null && offJobResultService.CurrentResult.OlmMeasurement != null)
            {
                var linkElement = offJobResultService.CurrentResult.SelectedLinkElement;
                previousLinkElement = offJobResultService.CurrentResult.PreviousElement;
                nextLinkElement = offJobResultService.CurrentResult.NextElement;
                // LinkElement takes the selected core element, while position and type come from
                // SelectedLinkElement; LinkElementType changes only when an element is selected
                // and otherwise keeps its last value.
                LinkElement = offJobResultService.CurrentResult.SelectedLinkElementCore;

                if (linkElement != null)
                {
                    elementPosition = new Distance(linkElement.Position);
                    LinkElementType = linkElement.Type;
                    // Distances are differences of positions: with previous, selected and next
                    // positions of 100, 250 and 400, both come to 150. A missing neighbour leaves
                    // its distance NaN.
                    if (previousLinkElement != null)
                        previousDistance = new Distance(linkElement.Position - previousLinkElement.Position);
                    if (nextLinkElement != null)
                        nextDistance = new Distance(nextLinkElement.Position - linkElement.Position);
                }

                var physicalEvent = offJobResultService.CurrentResult.SelectedOlmPhysicalEvent;
                if (physicalEvent != null)
                {
                    // Loss and reflectance come from the selected physical event whether or not a
                    // link element is selected; reflectance also takes the event status.
                    loss = new Loss(physicalEvent.PhysicalEvent.Loss);
                    reflectance = new Reflectance(physicalEvent.PhysicalEvent.Reflectance, physicalEvent.PhysicalEvent.Status);
                }
            }
            else
            {
                LinkElement = null;
            }

            // The position is formatted even when NaN; the unit text comes back separately and is
            // appended after a space.
            var position = elementPosition.ToString("W3", null, out var unit);
            Position = $"{position} {unit}";

            // Neighbour distances show as empty text when NaN, unlike position, loss and
            // reflectance, which are always passed to the formatter.
            PreviousElementDistance = double.IsNaN(previousDistance.Value) ? string.Empty : previousDistance.ToString("S3", null);
            NextElementDistance = double.IsNaN(nextDistance.Value) ? string.Empty : nextDistance.ToString("S3", null);

            LossValue = loss.ToString("G1", null);
            ReflectanceValue = reflectance.ToString("G0", null);

            IsPreviousElementAvailable = previousLinkElement != null;
            IsNextElementAvailable = nextLinkElement != null;

            // ReDraw is checked now and again inside the queued action, since handlers may detach
            // before the main thread runs it.
            if (ReDraw != null)
            {
                Device.BeginInvokeOnMainThread(() => { ReDraw?.Invoke(); });
            }
        }

    }
}
