using Ralsanex.Mvvm;

namespace Ralsanex.Fip.ViewModels.Models
{
    public enum SampleState
    {
        LiveVideo,
        Capturing,
        Analysing,
        Saving,
        Measure
    }

    /// <summary>
    /// Where the sample of the connected probe is: live video, one of the steps of a capture, or
    /// the measure on display.
    /// </summary>
    public class SampleSubject : NotifierObject
    {
        public static readonly string PropertyState = nameof(State);

        private SampleState _state;

        public SampleState State
        {
            get { return _state; }
            set { ChangeProperty(PropertyState, value, ref _state); }
        }
    }
}
