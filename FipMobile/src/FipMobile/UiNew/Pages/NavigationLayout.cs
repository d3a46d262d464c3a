/*
 * A horizontal bar holding one SegmentedControl bound to a SegmentedViewModelAdapter, with padding
 * and width adjusted per platform.
 */
using FipMobile.Ui.Base;
using FipMobile.ViewModels.Ui;
using Xamarin.Forms;

namespace FipMobile.UiNew.Pages
{
    class NavigationLayout : StackLayout
    {
        private readonly SegmentedViewModelAdapter _viewModel;

        public NavigationLayout(SegmentedViewModelAdapter viewModel)
        {
            _viewModel = viewModel;

            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            if (Device.RuntimePlatform == Device.iOS)
            {
                // iOS gets 10 units of padding at top and bottom instead of the 5 used on every
                // side elsewhere.
                Padding = new Thickness(5, 10, 5, 10);
            }
            else
            {
                Padding = new Thickness(5);
            }

            var segmentedControl = new SegmentedControl
            {
                BindingContext = _viewModel,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // The desktop check comes first: desktop gets a fixed 400-unit width and stays
            // centred, Android stretches the control across the bar, and other platforms keep
            // CenterAndExpand.
            if (Device.Idiom == TargetIdiom.Desktop)
            {
                segmentedControl.WidthRequest = 400;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                segmentedControl.HorizontalOptions = LayoutOptions.FillAndExpand;
            }

            Children.Add(segmentedControl);
        }
    }
}
