/*
 * Shows the selected link element of the off-job result service's current OLM measurement as
 * display strings: position, distances to its neighbours, loss, reflectance and splitter ratio.
 * The constructor sets up the commands and subscribes to measure and distance-unit messages, and
 * each message leads to UpdateResults, which rebuilds every display property from the service's
 * current result. When a new current result arrives, its PropertyChanged is hooked so selection
 * changes also trigger a refresh, and the previously hooked result is released first. The commands
 * move the selection on the result or open element details, and ReDraw is raised on the main
 * thread after each refresh.
 */
using Easy.MessageHub;
using Ralsanex.Kernos;
using Ralsanex.Olm;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Otdr;
using Ralsanex.Otdr.Value;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Ralsanex.TestFlow.Plugin.OLX.Views;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class LinkElementViewModel : BaseViewModel
    {
        /// <summary>
        /// Put in front of a splitter ratio, so a ratio of 32 shows as "1 : 32".
        /// </summary>
        private const string SPLITTER_RATIO_PREFIX = "1 : ";

        #region Public Properties
        /// <summary>
        /// Localized label from the resources, not tied to any measurement.
        /// </summary>
        public string LossText
        {
            get
            {
                return Resources.Resources.LossText;
            }
        }

        public string ReflectanceText
        {
            get
            {
                return Resources.Resources.ReflectanceText;
            }
        }

        /// <summary>
        /// Set from SelectedLinkElementCore while a result with a measurement exists, and set to
        /// null otherwise.
        /// </summary>
        public LinkElementCore LinkElement
        {
            get { return Get<LinkElementCore>(); }
            private set { Set(value); }
        }

        /// <summary>
        /// Always set by UpdateResults as the formatted distance, a space, then the unit the
        /// formatter reports.
        /// </summary>
        public string Position
        {
            get { return Get<string>(); }
            private set { Set(value); }
        }

        /// <summary>
        /// Empty unless both a selected element and a previous element exist.
        /// </summary>
        public string PreviousElementDistance
        {
            get { return Get<string>(); }
            private set { Set(value); }
        }

        public string NextElementDistance
        {
            get { return Get<string>(); }
            private set { Set(value); }
        }

        public string LossValue
        {
            get { return Get<string>(); }
            private set { Set(value); }
        }

        public string LossUnit
        {
            get { return Get<string>(); }
            private set { Set(value); }
        }

        public string ReflectanceValue
        {
            get { return Get<string>(); }
            private set { Set(value); }
        }

        public string ReflectanceUnit
        {
            get { return Get<string>(); }
            private set { Set(value); }
        }

        /// <summary>
        /// Follows only whether a previous element exists, whether or not an element is selected.
        /// </summary>
        public bool IsPreviousElementAvailable
        {
            get { return Get<bool>(); }
            private set { Set(value); }
        }

        public bool IsNextElementAvailable
        {
            get { return Get<bool>(); }
            private set { Set(value); }
        }

        /// <summary>
        /// Only updated when an element is selected, so it keeps its last value when the selection
        /// goes away.
        /// </summary>
        public LinkElementType LinkElementType
        {
            get { return Get<LinkElementType>(); }
            private set { Set(value); }
        }

        public string SplitterValue
        {
            get { return Get<string>(); }
            private set { Set(value); }
        }

        #endregion

        #region Private Fields
        readonly IOffJobResultService offJobResultService;
        readonly IDistanceUnitService distanceUnitService;
        readonly ApplicationStates appStates;
        /// <summary>
        /// Removes the handler from the result it was attached to, captured at hook time, so it
        /// still targets that object after CurrentResult has changed; null when nothing is hooked.
        /// </summary>
        Action unhookCurrentResult;
        #endregion

        #region commands
        public ICommand PreviousElementCommand { get; }
        public ICommand NextElementCommand { get; }
        public ICommand GoToElementDetailsCommand { get; }
        #endregion
        
        /// <summary>
        /// Initialize new LinkElementViewModel
        /// </summary>
        /// <param name="appStates"></param>
        /// <param name="offJobResultService"></param>
        /// <param name="messageHub"></param>
        /// <param name="distanceUnitService"></param>
        public LinkElementViewModel(ApplicationStates appStates, IOffJobResultService offJobResultService, IMessageHub messageHub, IDistanceUnitService distanceUnitService):base(messageHub)
        {
            this.offJobResultService = offJobResultService;
            this.appStates = appStates;
            this.distanceUnitService = distanceUnitService;
            PreviousElementCommand = new Command(AskForPreviousElement);
            NextElementCommand = new Command(AskForNextElement);
            GoToElementDetailsCommand = new Command(GoToElementDetailsPage);
            // Runs before the unit fields are set and before any result is hooked, so a result
            // that is already current is only followed for selection changes after the first
            // OnCurrentMeasureUpdated message.
            UpdateResults();
            LossUnit = Unit.Decibel.ToString();
            ReflectanceUnit = Unit.Decibel.ToString();
            Subscribe<OnCurrentMeasureUpdated>(UpdateCurrentMeasure);
            Subscribe<OnCurrentUnitUpdates>(UpdateCurrentDistanceUnit);
        }

        /// <summary>
        /// UpdateResults writes the service's current unit into the formatter before formatting, so
        /// a refresh is enough to switch units.
        /// </summary>
        private void UpdateCurrentDistanceUnit(OnCurrentUnitUpdates obj)
        {
            UpdateResults();
        }

        /// <summary>
        /// Does nothing without a result, a measurement or a previous element; the display is
        /// refreshed later through the SelectedLinkElementCore property change, not here.
        /// </summary>
        private void AskForPreviousElement(object arg)
        {
            if (offJobResultService.CurrentResult != null
                && offJobResultService.CurrentResult.OlmMeasurement != null
                && offJobResultService.CurrentResult.PreviousElement != null)
            {
                offJobResultService.CurrentResult.SelectPreviousElement();
            }
        }

        private void UpdateCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
            // Detaches from the old result first so its later selection changes no longer refresh
            // this view.
            unhookCurrentResult?.Invoke();
            unhookCurrentResult = null;
            var currentResult = offJobResultService.CurrentResult;
            if (currentResult != null)
            {
                // Hooks the selection changes of the new current result only, so that stepping
                // between elements refreshes this view; the previous result is unhooked first.
                currentResult.PropertyChanged += CurrentMeasure_PropertyChanged;
                unhookCurrentResult = () => currentResult.PropertyChanged -= CurrentMeasure_PropertyChanged;
            }
            UpdateResults();
        }

        /// <summary>
        /// Mirrors AskForPreviousElement, stepping forward instead.
        /// </summary>
        private void AskForNextElement(object arg)
        {
            if (offJobResultService.CurrentResult != null
                && offJobResultService.CurrentResult.OlmMeasurement != null
                && offJobResultService.CurrentResult.NextElement != null)
            {
                offJobResultService.CurrentResult.SelectNextElement();
            }
        }

        /// <summary>
        /// The Command was built from a parameterless action, so any command parameter is ignored.
        /// </summary>
        private void GoToElementDetailsPage()
        {
            if (offJobResultService.CurrentResult == null
                || offJobResultService.CurrentResult.OlmMeasurement == null)
                return;

            // On-job mode always opens details as a modal state; other modes need an empty stack
            // or AverageModePage on top, plus a selected element.
            if (appStates.AppMode == ApplicationStates.ApplicationMode.Onjob)
            {
                appStates.PushModalState(ApplicationStates.ModalPage.ElementDetails);
            }
            else
            {
                if (appStates.GetNavigationPage().Navigation.NavigationStack.Count == 0
                        || appStates.GetNavigationPage().Navigation.NavigationStack.Last().GetType() == typeof(AverageModePage))
                {
                    if (offJobResultService.CurrentResult.SelectedLinkElement != null)
                    {
                        appStates.PushApplicationState(ApplicationStates.Page.ElementDetails);
                    }
                }
            }

        }

        /// <summary>
        /// nameof yields only the last member name, "SelectedLinkElementCore", so other property
        /// changes on the result are ignored.
        /// </summary>
        private void CurrentMeasure_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(offJobResultService.CurrentResult.SelectedLinkElementCore))
            {
                UpdateResults();
            }
        }

        private void UpdateResults()
        {
            // NaN marks "no value": distances that stay NaN become empty strings below.
            Distance position = (Distance)double.NaN, previousDistance = (Distance)double.NaN, nextDistance = (Distance)double.NaN;

            // CurrentFormatter is reached through the type, so this unit also applies to any other
            // code formatting through it.
            OtdrFormatter.CurrentFormatter.DistanceUnit = distanceUnitService.CurrentUnit;

            Loss loss = (Loss)double.NaN;
            Reflectance reflectance = (Reflectance)double.NaN;

            Ralsanex.Olm.LinkElement previousElement = null;
            Ralsanex.Olm.LinkElement nextElement = null;

            // Cleared up front so anything but a splitter with a known ratio shows an empty value.
            SplitterValue = string.Empty;
            //Initialize variables
            if (offJobResultService.CurrentResult != null
                && offJobResultService.CurrentResult.OlmMeasurement != null)
            {
                Ralsanex.Olm.LinkElement currentLinkElement = offJobResultService.CurrentResult.SelectedLinkElement;
                previousElement = offJobResultService.CurrentResult.PreviousElement;
                nextElement = offJobResultService.CurrentResult.NextElement;

                LinkElement = offJobResultService.CurrentResult.SelectedLinkElementCore;
                if (currentLinkElement != null)
                {
                    position = new Distance(currentLinkElement.Position);
                    LinkElementType = currentLinkElement.Type;
                    if (previousElement != null)
                    {
                        // The distance back is current minus previous, and the distance ahead is
                        // next minus current, e.g. elements at 800, 1200 and 1500 give 400 and
                        // 300.
                        previousDistance = new Distance(currentLinkElement.Position - previousElement.Position);
                    }
                    if (nextElement != null)
                    {
                        nextDistance = new Distance(nextElement.Position - currentLinkElement.Position);
                    }
                }

                // Loss and reflectance come from the selected physical event on their own, so they
                // can be filled even when no link element is selected.
                OlmPhysicalEvent currentEvent = offJobResultService.CurrentResult.SelectedOlmPhysicalEvent;
                if (currentEvent != null)
                {
                    loss = new Loss(currentEvent.PhysicalEvent.Loss);
                    // The event status is passed along with the value so the Reflectance
                    // formatting can take it into account.
                    reflectance = new Reflectance(currentEvent.PhysicalEvent.Reflectance, currentEvent.PhysicalEvent.Status);
                }

                // A ratio of 0 counts as unknown and leaves SplitterValue empty; the check uses
                // LinkElementType just set from this element.
                if (currentLinkElement != null && LinkElementType == LinkElementType.Splitter && currentLinkElement.SplitterRatio != 0)
                {
                    SplitterValue = SPLITTER_RATIO_PREFIX + currentLinkElement.SplitterRatio.ToString();
                }
            }
            else
            {
                LinkElement = null;
            }

            //Distance format
            Distance distanceToBeFormatted = position;
            // Formatted even when NaN; the out parameter returns the unit the formatter chose,
            // which is appended after a space.
            string formattedPosition = distanceToBeFormatted.ToString("W3", null, out Unit distanceUnit);
            string unitTextPosition = distanceUnit.ToString();
            Position = formattedPosition + " " + unitTextPosition;

            PreviousElementDistance = double.IsNaN(previousDistance.Value) ? string.Empty : previousDistance.ToString("S3", null);
            NextElementDistance = double.IsNaN(nextDistance.Value) ? string.Empty : nextDistance.ToString("S3", null);
            // Unlike the distances, loss and reflectance are formatted even when they are still
            // NaN.
            LossValue = loss.ToString("G1", null);
            ReflectanceValue = reflectance.ToString("G0", null);

            IsPreviousElementAvailable = previousElement != null;
            IsNextElementAvailable = nextElement != null;

            // Queued on the main thread so subscribers draw there; the inner ?. checks again
            // because handlers may detach before the queued call runs.
            if (ReDraw != null)
            {
                Device.BeginInvokeOnMainThread(() => ReDraw?.Invoke());
            }
        }

        #region Events
        /// <summary>
        /// Signature for ReDraw, with no arguments; listeners read the properties themselves.
        /// </summary>
        public delegate void RedrawSurface();
        public event RedrawSurface ReDraw;
        #endregion
    }
}
