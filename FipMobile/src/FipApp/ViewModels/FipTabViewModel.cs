/*
 * Turns the application state into the tab view to show and into whether each tab can be chosen.
 * The constructor reads the current state, then refreshes on every StatesChanged event; the tab
 * buttons run GoToLiveVideoCommand or GoToLastMeasurementCommand taken from the command factory,
 * and those commands change the state that flows back here.
 */
using FipApp.States;
using Ralsanex.Fip.ViewModels.Commands;
using Ralsanex.Fip.ViewModels.Models;
using Ralsanex.Mvvm;
using Resources = Ralsanex.Fip.Resources.Properties.Fip.Resources;

namespace FipApp.ViewModels
{
    /// <summary>
    /// The two tabs above the probe screens: live video and the last measurement.
    /// </summary>
    public class FipTabViewModel : NotifierObject
    {
        /// <summary>
        /// Values bound by the view to pick its content; ToView maps each application state onto
        /// one of them.
        /// </summary>
        public enum Views
        {
            None,
            Disconnected,
            LiveVideo,
            LiveVideoMpo,
            ConnectionInProgress,
            FirmwareUpdateInProgress,
            CaptureInProgress,
            AnalysisInProgress,
            AnalysisInProgressMpo,
            Capture,
            CaptureMpo,
            Measure,
            MeasureMpo
        }

        /// <summary>
        /// Property names passed to ChangeProperty, which raises the change for the view's
        /// bindings.
        /// </summary>
        public static readonly string PropertyLiveVideoTabTitle = nameof(LiveVideoTabTitle);
        public static readonly string PropertyMeasureTabTitle = nameof(MeasureTabTitle);
        public static readonly string PropertySelectedView = nameof(SelectedView);
        public static readonly string PropertyCanGoToLiveVideo = nameof(CanGoToLiveVideo);
        public static readonly string PropertyCanGoToLastMeasurement = nameof(CanGoToLastMeasurement);

        private readonly TestsBinder _testsBinder;
        private readonly CommandFactory _commandFactory;
        private Views _selectedView;
        private bool _canGoToLiveVideo;
        private bool _canGoToLastMeasurement;

        public FipTabViewModel(ApplicationStatesSubject applicationStates, TestsBinder testsBinder, CommandFactory commandFactory)
        {
            _testsBinder = testsBinder;
            _commandFactory = commandFactory;
            // The lambda keeps this view model alive as long as applicationStates holds the
            // handler.
            applicationStates.StatesChanged += (oldStates, newStates) => Refresh(newStates.ApplicationState);
            Refresh(applicationStates.ApplicationState);
        }

        public string LiveVideoTabTitle
        {
            get { return Resources.LiveVideo; }
        }

        public string MeasureTabTitle
        {
            get { return Resources.Measurement; }
        }

        public Views SelectedView
        {
            get { return _selectedView; }
            // ChangeProperty stores the value in the field and raises PropertySelectedView for the
            // bindings.
            private set { ChangeProperty(PropertySelectedView, value, ref _selectedView); }
        }

        public bool CanGoToLiveVideo
        {
            get { return _canGoToLiveVideo; }
            private set { ChangeProperty(PropertyCanGoToLiveVideo, value, ref _canGoToLiveVideo); }
        }

        public bool CanGoToLastMeasurement
        {
            get { return _canGoToLastMeasurement; }
            private set { ChangeProperty(PropertyCanGoToLastMeasurement, value, ref _canGoToLastMeasurement); }
        }

        /// <summary>
        /// The command is fetched from the factory on each tap and run with no parameter.
        /// </summary>
        public void GoToLiveVideo()
        {
            _commandFactory.GetCommand<GoToLiveVideoCommand>().Execute(null);
        }

        public void GoToLastMeasurement()
        {
            _commandFactory.GetCommand<GoToLastMeasurementCommand>().Execute(null);
        }

        private void Refresh(ApplicationState applicationState)
        {
            // Live video can always be asked for: it shows once a probe is connected. The last
            // measurement can be asked for once the test has one.
            SelectedView = ToView(applicationState);
            CanGoToLiveVideo = true;
            // Read again on each state change, so the tab turns on once the binder reports a
            // measurement after a state change.
            CanGoToLastMeasurement = _testsBinder.CanShowLastMeasurement;
        }

        /// <summary>
        /// Several states share one view: SaveInProgress shows AnalysisInProgress, so saving looks
        /// like analysis; any state not listed gives None.
        /// </summary>
        private static Views ToView(ApplicationState applicationState)
        {
            switch (applicationState)
            {
                case ApplicationState.Disconnected:
                    return Views.Disconnected;
                case ApplicationState.ConnectionInProgress:
                    return Views.ConnectionInProgress;
                case ApplicationState.LiveVideo:
                    return Views.LiveVideo;
                case ApplicationState.CaptureInProgress:
                    return Views.CaptureInProgress;
                case ApplicationState.AnalysisInProgress:
                case ApplicationState.SaveInProgress:
                    return Views.AnalysisInProgress;
                case ApplicationState.Capture:
                    return Views.Capture;
                case ApplicationState.CaptureMpo:
                    return Views.CaptureMpo;
                case ApplicationState.Measure:
                    return Views.Measure;
                default:
                    return Views.None;
            }
        }
    }
}
