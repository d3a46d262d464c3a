/*
 * Keeps two states for the app, one derived from the probe's connection and sample and one for the
 * modal page that is open, and reports each change as an old and new snapshot pair.
 * ApplicationStatesSubject listens to PropertyChanged on ConnectionInfo and SampleSubject,
 * recomputes the application state from their current values, and sends it through the same locked
 * Change path as modal requests. Change raises StatesChanged only when a value differs.
 * StatesBinder lets a consumer read a snapshot of both states and subscribe a callback to
 * StatesChanged.
 */
using System;
using System.ComponentModel;
using Ralsanex.Fip.ViewModels.Models;

namespace FipApp.States
{
    public enum ApplicationState
    {
        /// <summary>
        /// The subject's field starts here, as the enum's zero value. GetProbeState never returns
        /// None, Capture or CaptureMpo, so those come only from SetApplicationState.
        /// </summary>
        None,
        Disconnected,
        ConnectionInProgress,
        LiveVideo,
        CaptureInProgress,
        AnalysisInProgress,
        SaveInProgress,
        Capture,
        Measure,
        CaptureMpo
    }

    public enum ModalState
    {
        /// <summary>
        /// The subject's field starts here, as the enum's zero value, meaning no modal page is
        /// open.
        /// </summary>
        None,
        Advanced,
        Preferences,
        UserMessage,
        TestFlowUserPrefs,
        Identification,
        TestConfig,
        Result,
        Archive
    }

    /// <summary>
    /// The application and modal states at one moment.
    /// </summary>
    public class ApplicationStates
    {
        /// <summary>
        /// The setters are private, so a snapshot keeps the pair it was built with.
        /// </summary>
        public ApplicationStates(ApplicationState applicationState, ModalState modalState)
        {
            ApplicationState = applicationState;
            ModalState = modalState;
        }

        public ApplicationState ApplicationState { get; private set; }

        public ModalState ModalState { get; private set; }
    }

    public interface IObserver<T>
    {
        void SubjectChange(T modifications);
    }

    public interface IStatesObserver : IObserver<ApplicationStates>
    {
    }

    /// <summary>
    /// The states of the FIP application. The application state follows the probe: its connection,
    /// then where its sample is (live video, capture, analysis, save, measure); the modal state
    /// tells which modal page is open. Each change is reported with the states before and after it.
    /// </summary>
    public class ApplicationStatesSubject
    {
        private readonly object _lock = new object();
        private readonly ConnectionInfo _connectionInfo;
        private readonly SampleSubject _sampleSubject;
        private ApplicationState _applicationState;
        private ModalState _modalState;

        public ApplicationStatesSubject(ConnectionInfo connectionInfo, SampleSubject sampleSubject)
        {
            _connectionInfo = connectionInfo;
            _sampleSubject = sampleSubject;
            // Both sources share one handler. The constructor computes no state, so the
            // application state stays None until either source raises its first change.
            _connectionInfo.PropertyChanged += ProbeOnPropertyChanged;
            _sampleSubject.PropertyChanged += ProbeOnPropertyChanged;
        }

        /// <summary>
        /// The first argument holds the states before the change and the second the states after
        /// it. Handlers run while the lock is held, so a change from another thread waits until
        /// they return.
        /// </summary>
        public event Action<ApplicationStates, ApplicationStates> StatesChanged;

        public ApplicationState ApplicationState
        {
            get { return _applicationState; }
        }

        public ModalState ModalState
        {
            get { return _modalState; }
        }

        public void SetApplicationState(ApplicationState applicationState)
        {
            // A null modal state keeps the current one; SetModalState passes null the other way.
            Change(applicationState, null);
        }

        public void SetModalState(ModalState modalState)
        {
            Change(null, modalState);
        }

        private void ProbeOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property of either source, whatever its name, triggers a full recompute. Repeats
            // of the same state raise nothing because Change compares.
            SetApplicationState(GetProbeState());
        }

        private ApplicationState GetProbeState()
        {
            // For example, Connected with Saving gives SaveInProgress, and Connected with any
            // unlisted sample state gives LiveVideo. A connection state other than Connecting or
            // Connected gives Disconnected, even if the sample is in Measure.
            switch (_connectionInfo.State)
            {
                case ConnectionState.Connecting:
                    return ApplicationState.ConnectionInProgress;
                case ConnectionState.Connected:
                    switch (_sampleSubject.State)
                    {
                        case SampleState.Capturing:
                            return ApplicationState.CaptureInProgress;
                        case SampleState.Analysing:
                            return ApplicationState.AnalysisInProgress;
                        case SampleState.Saving:
                            return ApplicationState.SaveInProgress;
                        case SampleState.Measure:
                            return ApplicationState.Measure;
                        default:
                            return ApplicationState.LiveVideo;
                    }
                default:
                    return ApplicationState.Disconnected;
            }
        }

        /// <summary>
        /// Changes are reported one at a time and in order, so every observer sees each step.
        /// </summary>
        private void Change(ApplicationState? applicationState, ModalState? modalState)
        {
            lock (_lock)
            {
                // The snapshot is taken before either field is assigned, so handlers receive the
                // true earlier pair.
                var oldStates = new ApplicationStates(_applicationState, _modalState);
                _applicationState = applicationState ?? _applicationState;
                _modalState = modalState ?? _modalState;
                // For example, SetModalState(Result) while Result is already open changes nothing
                // and raises no event.
                if (oldStates.ApplicationState == _applicationState && oldStates.ModalState == _modalState)
                    return;

                StatesChanged?.Invoke(oldStates, new ApplicationStates(_applicationState, _modalState));
            }
        }
    }

    /// <summary>
    /// Calls its observer back on each change of the application states.
    /// </summary>
    public class StatesBinder
    {
        private readonly ApplicationStatesSubject _subject;

        public StatesBinder(ApplicationStatesSubject subject)
        {
            _subject = subject;
        }

        public ApplicationStates CurrentStates
        {
            get { return new ApplicationStates(_subject.ApplicationState, _subject.ModalState); }
        }

        public void Initialize(Action<ApplicationStates, ApplicationStates> subjectChange)
        {
            // Each call adds one more subscription, and nothing here removes it. Passing the same
            // delegate twice makes it run twice per change.
            _subject.StatesChanged += subjectChange;
        }
    }
}
