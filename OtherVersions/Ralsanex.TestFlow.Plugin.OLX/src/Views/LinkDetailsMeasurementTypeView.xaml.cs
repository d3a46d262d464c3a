/*
 * Resolves its view model from the IoC container, binds the XAML to it, and disposes the view
 * model when the view is disposed through IDisposePage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkDetailsMeasurementTypeView : ContentView, IDisposePage
    {
        LinkDetailsMeasurementTypeViewModel viewModel;

        public LinkDetailsMeasurementTypeView()
        {
            viewModel = Factory.IocInstance.Get<LinkDetailsMeasurementTypeViewModel>();
            InitializeComponent();

            // Set after InitializeComponent, so the XAML bindings resolve against this view model.
            BindingContext = viewModel;
        }

        public void Dispose()
        {
            // Skips disposal if the container returned no view model.
            if (viewModel != null)
            {
                viewModel.Dispose();
            }
        }
    }
}
