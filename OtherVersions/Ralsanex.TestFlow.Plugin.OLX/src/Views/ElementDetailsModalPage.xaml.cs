/*
 * Shows element details as a Xamarin.Forms modal page bound to the supplied view model. The
 * constructor shows one of two toolbar layouts based on the runtime platform. Each layout pass
 * resets a nested scroll view to its top, and leaving the page disposes up to four nested views
 * looked up by name.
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

            // Only Android gets the Android toolbar; every other platform, iOS included, takes the
            // else branch.
            if (Device.RuntimePlatform == Device.Android) 
            {
                this.toolbarLayoutForAndroid.IsVisible = true;
                this.toolbarLayoutForiOS.IsVisible = false;
            }
            else 
            {
                this.toolbarLayoutForAndroid.IsVisible = false;
                this.toolbarLayoutForiOS.IsVisible = true;
            }

            BindingContext = viewModel;
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            ScrollView scrollView = this.ElementDetailContentView.FindByName("ElementScrollView") as ScrollView;
            if (scrollView != null)
            {
                // The scroll is not awaited and runs on every layout pass, not only the first.
                scrollView.ScrollToAsync(scrollView, ScrollToPosition.Start, animated: false);
            }

            base.LayoutChildren(x, y, width, height);
        }

        protected override void OnDisappearing()
        {
            // A view that is missing or lacks IDisposePage yields null and is skipped by the
            // null-conditional calls below.
            IDisposePage elementNavigationView = this.ElementDetailContentView.FindByName<ContentView>("ElementNavigationView") as IDisposePage;
            IDisposePage elementDetailsView = this.ElementDetailContentView.FindByName<ContentView>("ElementDetailsView") as IDisposePage;
            IDisposePage thresholdView = this.ElementDetailContentView.FindByName<ContentView>("ThresholdView") as IDisposePage;
            IDisposePage groupElementsView = this.ElementDetailContentView.FindByName<ContentView>("GroupElementsView") as IDisposePage;

            elementNavigationView?.Dispose();
            elementDetailsView?.Dispose();
            thresholdView?.Dispose();
            groupElementsView?.Dispose();

            base.OnDisappearing();
        }
    }
}
