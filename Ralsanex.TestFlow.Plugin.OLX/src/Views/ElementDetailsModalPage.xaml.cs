/*
 * Presents element details from the given view model in a modal page with the platform's toolbar.
 * Each layout pass resets the inner scroll view to its start, and leaving the page disposes named
 * child views that implement IDisposePage.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElementDetailsModalPage : ContentPage
    {
        public ElementDetailsModalPage(ElementDetailsViewModel viewModel)
        {
            InitializeComponent();

            // Every non-Android platform uses the iOS toolbar, so exactly one toolbar layout is
            // shown.
            if (Device.RuntimePlatform == Device.Android)
            {
                toolbarLayoutForAndroid.IsVisible = true;
                toolbarLayoutForiOS.IsVisible = false;
            }
            else
            {
                toolbarLayoutForAndroid.IsVisible = false;
                toolbarLayoutForiOS.IsVisible = true;
            }

            BindingContext = viewModel;
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // A missing view or one that is not a ScrollView gives null, which skips the reset.
            var scrollView = ElementDetailContentView.FindByName("ElementScrollView") as ScrollView;
            if (scrollView != null)
            {
                // The scroll is neither awaited nor animated, and it starts before the base layout
                // runs.
                scrollView.ScrollToAsync(scrollView, ScrollToPosition.Start, false);
            }

            base.LayoutChildren(x, y, width, height);
        }

        protected override void OnDisappearing()
        {
            // Each lookup is null when the view is missing or lacks IDisposePage, and the
            // null-conditional calls below then skip it.
            var elementNavigationView = ElementDetailContentView.FindByName<ContentView>("ElementNavigationView") as IDisposePage;
            var elementDetailsView = ElementDetailContentView.FindByName<ContentView>("ElementDetailsView") as IDisposePage;
            var thresholdView = ElementDetailContentView.FindByName<ContentView>("ThresholdView") as IDisposePage;
            var groupElementView = ElementDetailContentView.FindByName<ContentView>("GroupElementsView") as IDisposePage;

            elementNavigationView?.Dispose();
            elementDetailsView?.Dispose();
            thresholdView?.Dispose();
            groupElementView?.Dispose();

            base.OnDisappearing();
        }
    }
}
