/*
 * Keeps a localized description of the running capture step in line with the application state. It
 * reads the state once at construction and again on every StatesChanged event, and raises a
 * property change only through ChangeProperty.
 */
using FipApp.States;
using Ralsanex.Fip.Models.Measures;
using Ralsanex.Mvvm;
using Resources = Ralsanex.Fip.Resources.Properties.Fip.Resources;

namespace FipApp.ViewModels
{
    /// <summary>
    /// Tells which step of the capture is running.
    /// </summary>
    public class CaptureInProgressViewModel : NotifierObject
    {
        public static readonly string PropertyDescription = nameof(Description);

        private readonly IMeasureInfo _measureInfo;
        private string _description;

        public CaptureInProgressViewModel(ApplicationStatesSubject applicationStates, IMeasureInfo measureInfo)
        {
            _measureInfo = measureInfo;
            // Subscribing before the first Refresh means no state change is missed between reading
            // the state and listening for it.
            applicationStates.StatesChanged += (oldStates, newStates) => Refresh(newStates.ApplicationState);
            Refresh(applicationStates.ApplicationState);
        }

        public string Description
        {
            get { return _description; }
            private set { ChangeProperty(PropertyDescription, value, ref _description); }
        }

        private void Refresh(ApplicationState applicationState)
        {
            // States other than these three leave Description at its last value, so after the save
            // finishes the save text stays until another capture step starts.
            switch (applicationState)
            {
                case ApplicationState.CaptureInProgress:
                    Description = Resources.CaptureInProgress;
                    break;
                case ApplicationState.AnalysisInProgress:
                    Description = Resources.AnalysisInProgress;
                    break;
                case ApplicationState.SaveInProgress:
                    Description = Resources.SaveInProgress;
                    break;
            }
        }
    }
}
