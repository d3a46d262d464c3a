/*
 * Links a two-segment control (live video and measurement) with a FipTabViewModel in both
 * directions. Changes to view model properties update segment titles, enabled flags and the
 * selection. When a selection change reaches the model's UpdateCount notification, the adapter
 * compares it with the last known choice and asks the view model to go to live video or to the
 * last measurement. _liveVideoSelected holds that last choice, so the view model is only called on
 * a real switch.
 */
using System;
using System.ComponentModel;
using FipApp.ViewModels;
using FipMobile.ViewModels.Ui;

namespace FipMobile.ViewModels.Ui
{
    class SegmentedViewModelAdapter : SegmentedViewModel
    {
        /// <summary>
        /// Runs after the protected constructor has stored the segments. _liveVideoSelected starts
        /// true, so selecting live video at setup does not call GoToLiveVideo. Segments start
        /// disabled, so both are enabled before the current view is applied. Subscribing last means
        /// no view model events arrive during setup.
        /// </summary>
        public SegmentedViewModelAdapter(FipTabViewModel viewModel)
            : this(new Segment(viewModel.LiveVideoTabTitle), new Segment(viewModel.MeasureTabTitle))
        {
            _viewModel = viewModel;
            _liveVideoSelected = true;
            EnableSegment(_liveVideoSegment, true);
            EnableSegment(_measurementSegment, true);

            SelectActiveSegment(viewModel.SelectedView);

            _viewModel.PropertyChanged += ViewModelOnPropertyChanged;
        }

        /// <summary>
        /// Lets the public constructor build each segment once and pass the same instances both to
        /// the base list and to the fields.
        /// </summary>
        protected SegmentedViewModelAdapter(Segment liveVideoSegment, Segment measurementSegment) : base(liveVideoSegment, measurementSegment)
        {
            _liveVideoSegment = liveVideoSegment;
            _measurementSegment = measurementSegment;
        }

        public void SelectLiveVideo()
        {
            ChangeSelectedSegment(_liveVideoSegment);
        }

        public void SelectMeasurement()
        {
            ChangeSelectedSegment(_measurementSegment);
        }

        /// <summary>
        /// Segment counters notify on the segments themselves, so only the model's own counter
        /// reaches this override, and ChangeSelectedSegment bumps it on every selection change.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == PropertyUpdateCount)
                CheckToChangeState();
        }

        private void CheckToChangeState()
        {
            // If the selection matches the last known choice, nothing has changed and there is
            // nothing to do.
            if (_liveVideoSelected == _liveVideoSegment.Selected)
                return;

            if (_liveVideoSegment.Selected)
            {
                _liveVideoSelected = true;
                _viewModel.GoToLiveVideo();
            }
            else
            {
                _liveVideoSelected = false;
                _viewModel.GoToLastMeasurement();
            }
        }

        /// <summary>
        /// Maps each listed view model property to one segment update and ignores all other
        /// properties.
        /// </summary>
        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == FipTabViewModel.PropertyLiveVideoTabTitle)
                _liveVideoSegment.ChangeText(_viewModel.LiveVideoTabTitle);
            else if (e.PropertyName == FipTabViewModel.PropertyMeasureTabTitle)
                _measurementSegment.ChangeText(_viewModel.MeasureTabTitle);
            else if (e.PropertyName == FipTabViewModel.PropertySelectedView)
                SelectActiveSegment(_viewModel.SelectedView);
            else if (e.PropertyName == FipTabViewModel.PropertyCanGoToLiveVideo)
                EnableSegment(_liveVideoSegment, _viewModel.CanGoToLiveVideo);
            else if (e.PropertyName == FipTabViewModel.PropertyCanGoToLastMeasurement)
                EnableSegment(_measurementSegment, _viewModel.CanGoToLastMeasurement);
        }

        /// <summary>
        /// Idle and live-video views keep measurement enabled and select live video. In-progress
        /// views select live video first and then disable measurement, in that order so the segment
        /// being disabled is no longer the selected one. Capture and measure views enable
        /// measurement and select it. An unknown view throws ArgumentOutOfRangeException.
        /// </summary>
        private void SelectActiveSegment(FipTabViewModel.Views selectedView)
        {
            switch (selectedView)
            {
                case FipTabViewModel.Views.None:
                case FipTabViewModel.Views.Disconnected:
                case FipTabViewModel.Views.LiveVideo:
                case FipTabViewModel.Views.LiveVideoMpo:
                    EnableSegment(_measurementSegment, true);
                    ChangeSelectedSegment(_liveVideoSegment);
                    break;

                case FipTabViewModel.Views.ConnectionInProgress:
                case FipTabViewModel.Views.FirmwareUpdateInProgress:
                case FipTabViewModel.Views.CaptureInProgress:
                case FipTabViewModel.Views.AnalysisInProgress:
                case FipTabViewModel.Views.AnalysisInProgressMpo:
                    ChangeSelectedSegment(_liveVideoSegment);
                    EnableSegment(_measurementSegment, false);
                    break;

                case FipTabViewModel.Views.Capture:
                case FipTabViewModel.Views.CaptureMpo:
                case FipTabViewModel.Views.Measure:
                case FipTabViewModel.Views.MeasureMpo:
                    EnableSegment(_measurementSegment, true);
                    ChangeSelectedSegment(_measurementSegment);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(selectedView), selectedView, null);
            }
        }

        private readonly Segment _liveVideoSegment;
        private readonly Segment _measurementSegment;
        private readonly FipTabViewModel _viewModel;
        /// <summary>
        /// The last selection the view model was told about; true means live video.
        /// </summary>
        private bool _liveVideoSelected;
    }
}
