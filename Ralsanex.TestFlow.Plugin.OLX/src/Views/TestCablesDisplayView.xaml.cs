/*
 * Binds this Xamarin.Forms view to a view model taken from the IoC container, and disposes that
 * view model when the page is disposed.
 */
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestCablesDisplayView : ContentView, IDisposePage
    {
        private ViewModels.TestCablesDisplayViewModel viewModel;

        public TestCablesDisplayView()
        {
            viewModel = Factory.IocInstance.Get<ViewModels.TestCablesDisplayViewModel>();
            InitializeComponent();
            // The XAML bindings created by InitializeComponent take their values once this context
            // is assigned.
            BindingContext = viewModel;
        }

        /// <summary>
        /// Passes disposal on to the view model, skipping it when none is held.
        /// </summary>
        public void Dispose() { if (viewModel != null) viewModel.Dispose(); }


    }
}
