/*
 * Builds a list cell for one test line: a vertical stack holding a two-line identifier label and a
 * right-aligned container wrapping a TestLineView taken from the view factory. The stack's
 * background follows the bound view model's Selected flag through a color converter. The cell
 * keeps the bound view model so that OnSwip can mark it selected and hand it to a callback, while
 * OnClick clears the selection and fires a cancel callback. A static reference shared by every
 * cell lets a swipe or click on any row unselect the row swiped last. Dispose passes on to the
 * wrapped TestLineView.
 */
using System;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowNGMobile.App.Services;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    class TestLineViewCell : ViewCell, IDisposable
    {
        protected static readonly double HeightRequestScale = Device.RuntimePlatform == Device.iOS ? 1.1 : 1.3;
        TestLineViewModel _viewModel;
        TestLineView _testLineView;

        private static readonly Converters.SelectedItemColorConverter _selectedConverter = new Converters.SelectedItemColorConverter();
        /// <summary>
        /// Static, so it is shared by all cells. This lets a swipe on one row clear the highlight
        /// of a row swiped earlier.
        /// </summary>
        private static TestLineViewModel _lastSelectedViewModel = null;

        public TestLineViewCell(ViewFactory viewFactory)
        {
            var com = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                Orientation = StackOrientation.Vertical,
                Padding = 0,
            };
            // The background is bound to Selected, so setting Selected in OnSwip or
            // CancelLastSelection recolors the row with no further code.
            com.SetBinding(StackLayout.BackgroundColorProperty, TestLineViewModel.PropertySelected, converter: _selectedConverter);

            var identifierLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                LineBreakMode = LineBreakMode.CharacterWrap,
                MaxLines = 2,
                FontSize = 12,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(2, 0),
            };
            identifierLabel.SetBinding(Label.TextProperty, TestLineViewModel.PropertyAggregatedIdentifier);
            com.Children.Add(identifierLabel);

            var container = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(8,3,8,3),
            };

            _testLineView = viewFactory.Get<TestLineView>();
            container.Children.Add(_testLineView);
            com.Children.Add(container);
            View = com;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The cast gives null when the context is not a TestLineViewModel, and OnSwip then
            // does nothing after clearing the old selection.
            _viewModel = BindingContext as TestLineViewModel;
        }

        public void Dispose()
        {
            _testLineView.Dispose();
        }

        public Action<TestLineViewModel> OnSwipAction { get; set; }
        public Action OnCancelAction { get; set; }

        public void OnSwip()
        {
            CancelLastSelection();

            // The previous row has already been cleared here, so a swipe with no callback or no
            // bound model leaves no row selected.
            if (OnSwipAction == null || _viewModel == null)
                return;

            _lastSelectedViewModel = _viewModel;
            _viewModel.Selected = true;

            OnSwipAction.Invoke(_viewModel);
        }

        public void OnClick()
        {
            CancelLastSelection();

            OnCancelAction?.Invoke();
        }

        private void CancelLastSelection()
        {
            if (_lastSelectedViewModel == null)
                return;

            // The reference is not reset, so a later call sets Selected to false again on the same
            // model.
            _lastSelectedViewModel.Selected = false;
        }
    }
}
