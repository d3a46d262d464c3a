/*
 * Decides whether the multi-capture connector display is active and keeps the MPO capture process
 * in step with the application and modal states. The constructor hands SubjectChange to the states
 * binder, so every state change refreshes the connector first and then the capture process view
 * model. Connector queries read the binder's current states at the moment they are called.
 * Depending on the application state, the connector used is either the one from the test
 * configuration or one adjusted by user preferences.
 */
using FipApp.States;
using Ralsanex.Fip.Extensions;
using Ralsanex.Fip.Models;
using Ralsanex.Fip.Models.Measures;
using Ralsanex.Fip.Models.UserPreferences;
using Ralsanex.Fip.ViewModels.ViewModels.LiveVideo;
using Ralsanex.Fip.ViewModels.ViewModels.Mpo;

namespace FipApp.Controllers
{
    internal class ApplicationConnectorViewModel : SelectableMpoConnectorViewModel
    {
        private readonly StatesBinder _statesBinder;
        private readonly UserPreferencesModel _userPreferencesModel;
        private readonly MpoCaptureProcessViewModel _mpoCaptureProcessViewModel;
        private readonly IMeasureInfo _measureInfo;

        public ApplicationConnectorViewModel(IMeasureInfo measureInfo, FocusViewModel focusViewModel, StatesBinder statesBinder, UserPreferencesModel userPreferencesModel, MpoCaptureProcessViewModel mpoCaptureProcessViewModel)
            : base(measureInfo, focusViewModel)
        {
            _statesBinder = statesBinder;
            _userPreferencesModel = userPreferencesModel;
            _mpoCaptureProcessViewModel = mpoCaptureProcessViewModel;
            _measureInfo = measureInfo;
            // Initialize runs after every field is assigned, so SubjectChange finds them set even
            // if the binder calls it right away.
            _statesBinder.Initialize(SubjectChange);
        }

        /// <summary>
        /// Both arguments are ignored, and the refreshes read the binder's current states instead.
        /// </summary>
        private void SubjectChange(ApplicationStates oldStates, ApplicationStates newStates)
        {
            RefreshConnector(false);
            RefreshMpoCaptureProcessViewModel();
        }

        /// <summary>
        /// Returns false whenever the base check fails. Otherwise the answer depends on the
        /// application state, and any state not listed below gives false.
        /// </summary>
        protected override bool ConnectorIsActive()
        {
            if (!base.ConnectorIsActive())
                return false;

            switch (_statesBinder.CurrentStates.ApplicationState)
            {
                // In live video only the four-capture and three-capture connectors count, and the
                // measure state is not checked.
                case ApplicationState.LiveVideo:
                    if (Connector == ConnectorType.FourCaptures)
                        return true;
                    return Connector == ConnectorType.ThreeCaptures;

                // During capture, measurement, analysis and CaptureMpo, the connector must satisfy
                // IsMf, the measure state must not be None, and the modal state must not be
                // Archive.
                case ApplicationState.Capture:
                case ApplicationState.CaptureInProgress:
                case ApplicationState.Measure:
                case ApplicationState.AnalysisInProgress:
                case ApplicationState.CaptureMpo:
                    return Connector.IsMf() && MeasureInfo.MeasureState != FipMeasureState.None && _statesBinder.CurrentStates.ModalState != ModalState.Archive;
            }
            return false;
        }

        /// <summary>
        /// Acts only when the modal state is None and leaves the capture process unchanged under
        /// any other modal. When disconnected it resets the capture process; in any other state it
        /// refreshes it and passes whether live video is current.
        /// </summary>
        private void RefreshMpoCaptureProcessViewModel()
        {
            switch (_statesBinder.CurrentStates.ModalState)
            {
                case ModalState.None:
                    {
                        var isLiveVideo = _statesBinder.CurrentStates.ApplicationState == ApplicationState.LiveVideo;
                        if (_statesBinder.CurrentStates.ApplicationState == ApplicationState.Disconnected)
                        {
                            _mpoCaptureProcessViewModel.Reset();
                            return;
                        }
                        _mpoCaptureProcessViewModel.RefreshState(isLiveVideo);
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns None when the test configuration is null. In LiveVideo, Capture,
        /// CaptureInProgress, Measure and AnalysisInProgress the configured connector goes through
        /// the user preferences' GetValidConnector. In CaptureMpo and every other state the
        /// configured connector is returned as is.
        /// </summary>
        private ConnectorType GetCurrentConnector()
        {
            if (_measureInfo.Connector.TestConfig == null)
                return ConnectorType.None;

            var connector = _measureInfo.Connector.TestConfig.Connector;
            switch (_statesBinder.CurrentStates.ApplicationState)
            {
                case ApplicationState.LiveVideo:
                case ApplicationState.Capture:
                case ApplicationState.CaptureInProgress:
                case ApplicationState.Measure:
                case ApplicationState.AnalysisInProgress:
                    connector = _userPreferencesModel.GetValidConnector(connector);
                    break;
            }
            return connector;
        }

        /// <summary>
        /// True only when the current connector is a three-capture one and the application is in a
        /// capture, measure, analysis or CaptureMpo state. Live video gives false here even with a
        /// three-capture connector.
        /// </summary>
        public bool CanDisplay3CapturesConnector()
        {
            if (!GetCurrentConnector().IsThreeCapture())
                return false;

            switch (_statesBinder.CurrentStates.ApplicationState)
            {
                case ApplicationState.Capture:
                case ApplicationState.CaptureInProgress:
                case ApplicationState.Measure:
                case ApplicationState.AnalysisInProgress:
                case ApplicationState.CaptureMpo:
                    return true;
            }
            return false;
        }
    }
}
