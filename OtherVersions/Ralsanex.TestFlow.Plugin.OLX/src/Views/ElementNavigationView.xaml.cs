/*
 * Builds a Xamarin.Forms view whose bindings come from a view model resolved from the IoC
 * container, and disposes that view model when the view is disposed.
 */
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElementNavigationView : ContentView, IDisposePage
    {
        ViewModels.ElementNavigationViewModel viewModel;
        public ElementNavigationView()
        {
            viewModel = Factory.IocInstance.Get<ViewModels.ElementNavigationViewModel>();
            InitializeComponent();
            // Assigned after InitializeComponent, so the XAML-built controls exist when bindings
            // attach.
            BindingContext = viewModel;
        }

        public void Dispose()
        {
            // Skips disposal if the container returned null.
            if (viewModel != null)
            {
                viewModel.Dispose();
            }
        }
    }
}
