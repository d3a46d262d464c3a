/*
 * Modal page bound to a link-details view model that shows either the Android or the iOS toolbar
 * layout. On disappearing, it disposes three named child views if they implement
 * Common.IDisposePage, then the view model.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkDetailsModalPage : ContentPage
    {
        private LinkDetailsPageViewModel viewModel;

        public LinkDetailsModalPage(LinkDetailsPageViewModel viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;

            // Exactly one toolbar layout ends up visible, and every platform other than Android
            // gets the iOS layout.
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

            BindingContext = this.viewModel;
        }

        protected override void OnDisappearing()
        {
            // If a name is not found, or the view found does not implement Common.IDisposePage,
            // the as cast gives null and the null checks below skip it.
            var view2 = LinkDetailsView.FindByName<ContentView>("LinkDetailsMeasurementTypeView") as Common.IDisposePage;
            var view3 = LinkDetailsView.FindByName<ContentView>("TestCablesDisplayView") as Common.IDisposePage;
            var view4 = LinkDetailsView.FindByName<ContentView>("ThresholdView") as Common.IDisposePage;

            if (view2 != null)
            {
                view2.Dispose();
            }
            if (view3 != null)
            {
                view3.Dispose();
            }
            if (view4 != null)
            {
                view4.Dispose();
            }
            // Disposed after the child views, each time the page disappears.
            viewModel.Dispose();

            base.OnDisappearing();
        }
    }
}
