/*
 * Drives the previous/next element navigation bar for the current off-job result. The constructor
 * wires two commands and, when a result exists, subscribes to its PropertyChanged and fills the
 * bound properties once. Each later change of SelectedLinkElementCore reruns UpdateResults, which
 * reads the selected, previous and next elements and formats the gaps between them. The commands
 * either move the result's selection or, outside on-job mode with no session or no result, pop the
 * application state.
 */
using System.ComponentModel;
using System.Windows.Input;
using Easy.MessageHub;
using Ralsanex.Olm;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.Otdr;
using Ralsanex.Otdr.Value;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class ElementNavigationViewModel : BaseViewModel
    {
        private readonly IOffJobResultService resultsService;
        private readonly IDistanceUnitService distanceUnitService;
        private IOlxSessionManager olxSessionManager;
        private ApplicationStates appStates;

        public LinkElementCore LinkElement { get => Get<LinkElementCore>(); private set => Set(value); }

        public bool IsPreviousElementAvailable { get => Get<bool>(); private set => Set(value); }

        public bool IsNextElementAvailable { get => Get<bool>(); private set => Set(value); }

        public string PreviousElementDistance { get => Get<string>(); private set => Set(value); }

        public string NextElementDistance { get => Get<string>(); private set => Set(value); }

        public ICommand PreviousElementCommand { get; }
        public ICommand NextElementCommand { get; }

        /// <summary>
        /// The subscription made in UpdateCurrentMeasure is tied to the result current at
        /// construction; a result assigned to the service later is not observed by this instance.
        /// </summary>
        public ElementNavigationViewModel(ApplicationStates appStates, IOlxSessionManager olxSessionManager, IOffJobResultService resultsService, IDistanceUnitService distanceUnitService, IMessageHub messageHub) : base(messageHub)
        {
            this.distanceUnitService = distanceUnitService;
            this.resultsService = resultsService;
            this.appStates = appStates;
            this.olxSessionManager = olxSessionManager;

            PreviousElementCommand = new Command(AskForPreviousElement);
            NextElementCommand = new Command(AskForNextElement);
            UpdateCurrentMeasure();
        }

        private void AskForPreviousElement(object arg)
        {
            // Outside on-job mode, a missing session or result leaves nothing to navigate, so the
            // state stack is popped and the method returns; in on-job mode it falls through and
            // acts only if a result exists.
            if ((olxSessionManager.CurrentSession == null || resultsService.CurrentResult == null) && appStates.AppMode != ApplicationStates.ApplicationMode.Onjob)
            {
                appStates.PopApplicationState();
                return;
            }

            // The selection moves only when PreviousElement is non-null; if that call changes
            // SelectedLinkElementCore, the change comes back through
            // CurrentMeasure_PropertyChanged and the distances are recomputed.
            if (resultsService.CurrentResult != null && resultsService.CurrentResult.PreviousElement != null)
            {
                resultsService.CurrentResult.SelectPreviousElement();
            }
        }

        private void AskForNextElement(object arg)
        {
            if ((olxSessionManager.CurrentSession == null || resultsService.CurrentResult == null) && appStates.AppMode != ApplicationStates.ApplicationMode.Onjob)
            {
                appStates.PopApplicationState();
                return;
            }

            // Forward counterpart of the check in AskForPreviousElement, keyed on NextElement.
            if (resultsService.CurrentResult != null && resultsService.CurrentResult.NextElement != null)
            {
                resultsService.CurrentResult.SelectNextElement();
            }
        }

        private void UpdateCurrentMeasure()
        {
            if (resultsService.CurrentResult != null)
            {
                resultsService.CurrentResult.PropertyChanged += CurrentMeasure_PropertyChanged;
                UpdateResults();
            }
        }

        private void CurrentMeasure_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the selected-element notification triggers a rebuild; every other property
            // change raised by the result is ignored.
            if (resultsService.CurrentResult != null && e.PropertyName == nameof(resultsService.CurrentResult.SelectedLinkElementCore))
            {
                UpdateResults();
            }
        }

        private void UpdateResults()
        {
            LinkElement previousElement = null;
            LinkElement nextElement = null;
            // NaN marks a missing neighbour and is carried through to the string step, where it
            // becomes an empty label.
            var previousElementDistance = (Distance)double.NaN;
            var nextElementDistance = (Distance)double.NaN;

            // The unit is set on the shared formatter before any ToString call, so both gaps
            // follow the user's current unit; other code formatting through CurrentFormatter sees
            // the same unit.
            OtdrFormatter.CurrentFormatter.DistanceUnit = distanceUnitService.CurrentUnit;

            if (resultsService.CurrentResult != null && resultsService.CurrentResult.OlmMeasurement != null)
            {
                var selectedElement = resultsService.CurrentResult.SelectedLinkElement;
                previousElement = resultsService.CurrentResult.PreviousElement;
                nextElement = resultsService.CurrentResult.NextElement;
                LinkElement = resultsService.CurrentResult.SelectedLinkElementCore;

                if (previousElement != null)
                {
                    // The gaps are differences of positions, so both are positive when elements
                    // are ordered by position: selected at 1200 and previous at 950 gives 250, and
                    // a next element at 1500 gives 300.
                    previousElementDistance = new Distance(selectedElement.Position - previousElement.Position);
                }

                if (nextElement != null)
                {
                    nextElementDistance = new Distance(nextElement.Position - selectedElement.Position);
                }
            }

            // A NaN gap yields an empty string instead of a formatted "S3" distance, so the label
            // is blank when no neighbour exists.
            PreviousElementDistance = double.IsNaN(previousElementDistance.Value) ? string.Empty : previousElementDistance.ToString("S3", null);
            NextElementDistance = double.IsNaN(nextElementDistance.Value) ? string.Empty : nextElementDistance.ToString("S3", null);

            // Availability follows the same null checks as the distances, so a blank distance
            // always goes with an unavailable direction.
            IsPreviousElementAvailable = previousElement != null;
            IsNextElementAvailable = nextElement != null;
        }
    }
}
