using System;
using System.ComponentModel;
using Ralsanex.Fip.Models.Identifications;
using Ralsanex.Fip.Models.Measures;
using Ralsanex.Fip.Models.Results;

namespace Ralsanex.Fip.Models.Tests
{
    [Flags]
    public enum FipTestState
    {
        None = 0,
        Captured = 1,
        Analysed = 2,
        Saved = 4,
        FipResultsLoadedFromFile = 8
    }

    /// <summary>
    /// A fibre end-face test: its identification, captured image, analysis result and verdict, and
    /// the file it is saved to.
    /// </summary>
    public class FipTest : INotifyPropertyChanged, IAlnerixMeasure
    {
        public static readonly string PropertySaveInProgress = nameof(SaveInProgress);
        public static readonly string PropertyRedoCancelled = nameof(RedoCancelled);
        public static readonly string PropertyState = nameof(State);

        private bool _saveInProgress;
        private bool _redoCancelled;
        private FipTestState _state;

        public event PropertyChangedEventHandler PropertyChanged;

        public FipIdentification Identification { get; set; }

        public FipTestState State
        {
            get { return _state; }
        }

        public string ImagePath { get; set; }

        public MeasureResult MeasureResult { get; set; }

        public Verdict Result { get; set; }

        Verdict IAlnerixMeasure.Verdict
        {
            get { return Result; }
        }

        public string SaveFilePath { get; set; }

        public bool SaveInProgress
        {
            get { return _saveInProgress; }
            set
            {
                if (_saveInProgress == value)
                    return;

                _saveInProgress = value;
                OnPropertyChanged(PropertySaveInProgress);
            }
        }

        public bool RedoCancelled
        {
            get { return _redoCancelled; }
            protected set
            {
                if (_redoCancelled == value)
                    return;

                _redoCancelled = value;
                OnPropertyChanged(PropertyRedoCancelled);
            }
        }

        public bool IsStateSet(FipTestState state)
        {
            return (_state & state) == state;
        }

        public void SetState(FipTestState state)
        {
            _state |= state;
            OnPropertyChanged(PropertyState);
        }

        public void ClearState(FipTestState state)
        {
            _state &= ~state;
            OnPropertyChanged(PropertyState);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A test run for a test of the host's job. Its result file is named by the host, and a test
    /// whose result was loaded from that file is captured again only once the redo is confirmed.
    /// </summary>
    public class TestFlowTest : FipTest
    {
        public TestFlowTest(Func<string> getResultFileName)
        {
            GetResultFileName = getResultFileName;
        }

        public Func<string> GetResultFileName { get; private set; }

        public bool HasResult()
        {
            return IsStateSet(FipTestState.Analysed) || IsStateSet(FipTestState.FipResultsLoadedFromFile);
        }

        /// <summary>
        /// A confirmed redo drops the loaded result so a new capture replaces it; a declined one
        /// keeps it and reports the cancellation.
        /// </summary>
        public void ConfirmRedo(bool redo)
        {
            if (redo)
            {
                ClearState(FipTestState.FipResultsLoadedFromFile);
                RedoCancelled = false;
            }
            else
            {
                RedoCancelled = true;
            }
        }
    }

    public interface IAlnerixDrawable
    {
        object Reference { get; }
    }

    public abstract class TestConfigurationsBase
    {
    }
}
