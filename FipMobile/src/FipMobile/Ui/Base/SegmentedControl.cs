/*
 * Builds one equal-width button per segment of the bound SegmentedViewModel. A new binding context
 * unhooks the old segments, clears the grid and rebuilds it; every property change of a segment
 * repaints all the buttons from the segments' text, enabled and selected values, and a tap asks
 * the view model to select that segment.
 */
using System.Collections.Generic;
using System.ComponentModel;
using FipMobile.ViewModels.Ui;
using Xamarin.Forms;

namespace FipMobile.Ui.Base
{
    /// <summary>
    /// One button per segment of the segmented view model; the selected segment is highlighted and
    /// a tap selects another one.
    /// </summary>
    class SegmentedControl : Grid
    {
        /// <summary>
        /// Pairs each segment with its button in column order; the list index is the grid column.
        /// </summary>
        private readonly List<(SegmentedViewModel.Segment Segment, Button Button)> _buttons = new List<(SegmentedViewModel.Segment, Button)>();
        private SegmentedViewModel _viewModel;

        public SegmentedControl()
        {
            ColumnSpacing = 0;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var viewModel = BindingContext as SegmentedViewModel;
            // A binding context that is the same model, or null again, keeps the buttons as they
            // are.
            if (viewModel == _viewModel)
                return;

            // Unhooking the old segments stops them from repainting buttons that are about to be
            // removed.
            foreach (var item in _buttons)
                item.Segment.PropertyChanged -= SegmentOnPropertyChanged;

            _buttons.Clear();
            Children.Clear();
            ColumnDefinitions.Clear();
            _viewModel = viewModel;
            if (_viewModel == null)
                return;

            foreach (var segment in _viewModel.GetSegments())
            {
                var button = new Button();
                // Each button keeps its own segment; the view model decides which segments end up
                // selected.
                button.Clicked += (sender, args) => _viewModel.ChangeSelectedSegment(segment);
                segment.PropertyChanged += SegmentOnPropertyChanged;
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The column is the button's index: the third segment goes to column 2 of row 0.
                Children.Add(button, _buttons.Count, 0);
                _buttons.Add((segment, button));
            }

            Refresh();
        }

        private void SegmentOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            foreach (var item in _buttons)
            {
                item.Button.Text = item.Segment.Text;
                item.Button.IsEnabled = item.Segment.Enabled;
                // A selected segment is filled and shows light text; the others are transparent
                // with blue text.
                item.Button.BackgroundColor = item.Segment.Selected ? Styles.DORLEREXLightBlue : Color.Transparent;
                item.Button.TextColor = item.Segment.Selected ? Styles.LightColor : Styles.DORLEREXLightBlue;
            }
        }
    }
}
