/*
 * Shows link details on a modal Xamarin.Forms page bound to a supplied view model, and picks
 * between two toolbar layouts by runtime platform. When the page disappears, it disposes three
 * named child views inside LinkDetailsView and then the view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;



namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkDetailsModalPage : ContentPage
    {
        /// <summary>
        /// Kept so OnDisappearing disposes the same instance set as BindingContext.
        /// </summary>
        LinkDetailsPageViewModel viewModel;

        public LinkDetailsModalPage(LinkDetailsPageViewModel viewModel)
        {
            // Runs first because it creates the toolbar layout fields used below.
            InitializeComponent();

            this.viewModel = viewModel;

            // Every non-Android platform falls to the iOS toolbar.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                toolbarLayoutForAndroid.IsVisible = true; //Show Android Toolbar
                toolbarLayoutForiOS.IsVisible = false;  //Hide iOS Toolbar
            }
            else
            {
                toolbarLayoutForAndroid.IsVisible = false; //Hide Android Toolbar
                toolbarLayoutForiOS.IsVisible = true;  //Show iOS Toolbar
            }
            BindingContext = this.viewModel;
        }

        /// <summary>
        /// Views that aren't found or don't implement IDisposePage are skipped by the
        /// null-conditional call.
        /// </summary>
        protected override void OnDisappearing()
        {
            // dispose views for this page
            (this.LinkDetailsView.FindByName<ContentView>("LinkDetailsMeasurementTypeView") as IDisposePage)?.Dispose();
            (this.LinkDetailsView.FindByName<ContentView>("TestCablesDisplayView") as IDisposePage)?.Dispose();
            (this.LinkDetailsView.FindByName<ContentView>("ThresholdView") as IDisposePage)?.Dispose();

            // dispose viewmodel for this page
            viewModel.Dispose();

            base.OnDisappearing();
        }
    }
}
