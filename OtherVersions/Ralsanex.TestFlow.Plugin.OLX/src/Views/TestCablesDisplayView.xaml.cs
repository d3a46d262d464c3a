/*
 * Resolves its view model from the IoC container, binds the XAML layout to it, and disposes the
 * view model when the view's own Dispose is called.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestCablesDisplayView : ContentView, IDisposePage
    {
        TestCablesDisplayViewModel viewModel;

        public TestCablesDisplayView()
        {
            viewModel = Factory.IocInstance.Get<TestCablesDisplayViewModel>();
            InitializeComponent();
            // Set after InitializeComponent, so the elements built from XAML inherit this binding
            // context.
            BindingContext = viewModel;
        }

        public void Dispose()
        {
            // Guards against a null result from the container lookup.
            if (viewModel != null)
            {
                viewModel.Dispose();
            }
        }
    }
}
