/*
 * Compiled XAML view whose bindings read from a DetectorViewModel fetched from the IoC container
 * when the view is constructed.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotConnectedView : ContentView
    {
        private DetectorViewModel viewModel;

        public NotConnectedView()
        {
            viewModel = Factory.IocInstance.Get<DetectorViewModel>();

            InitializeComponent();
            // Bindings in the loaded XAML resolve against this view model.
            BindingContext = viewModel;
        }
    }
}
