/*
 * Shows link details as a page whose binding context is the injected view model, and hands back
 * navigation to that view model. When the page disappears, it disposes three named child views
 * found inside LinkDetailsView, then the view model.
 */
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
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
            BindingContext = this.viewModel;
        }

        public void GoBack()
        {
            viewModel.GoBack();
        }

        protected override void OnDisappearing()
        {
            (LinkDetailsView.FindByName<ContentView>("LinkDetailsMeasurementTypeView") as IDisposePage)?.Dispose();
            (LinkDetailsView.FindByName<ContentView>("TestCablesDisplayView") as IDisposePage)?.Dispose();
            (LinkDetailsView.FindByName<ContentView>("ThresholdView") as IDisposePage)?.Dispose();
            // The child views are disposed before the view model. A named view that is absent or
            // does not implement IDisposePage is skipped by the null-conditional call.
            viewModel.Dispose();

            base.OnDisappearing();
        }
    }
}
