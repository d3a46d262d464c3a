/*
 * Xamarin.Forms page that binds to the view model passed to its constructor and forwards back
 * navigation to it. Each time it disappears, it disposes three named child views that implement
 * IDisposePage, then the view model.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkDetailsPage : ContentPage, IGoBackPage
    {
        private LinkDetailsPageViewModel viewModel;
        public LinkDetailsPage(LinkDetailsPageViewModel viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            // Setting the binding context makes the page's XAML bindings resolve against the view
            // model.
            this.BindingContext = this.viewModel;
        }

        public void GoBack()
        {
            this.viewModel.GoBack();
        }

        protected override void OnDisappearing()
        {
            var measurementTypeView = LinkDetailsView.FindByName<ContentView>("LinkDetailsMeasurementTypeView");
            var cablesView = LinkDetailsView.FindByName<ContentView>("TestCablesDisplayView");
            var thresholdView = LinkDetailsView.FindByName<ContentView>("ThresholdView");

            // A view that was not found is null, so the pattern check skips it.
            if (measurementTypeView is IDisposePage MeasurementType)
            {
                MeasurementType.Dispose();
            }

            if (cablesView is IDisposePage cables)
            {
                cables.Dispose();
            }

            if (thresholdView is IDisposePage threshold)
            {
                threshold.Dispose();
            }

            this.viewModel.Dispose();
            base.OnDisappearing();
        }
    }
}
