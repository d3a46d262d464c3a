/*
 * Builds a XAML-compiled view whose bindings read a DetectorViewModel taken from the IoC
 * container.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotConnectedView : ContentView
    {
        DetectorViewModel viewModel;
        public NotConnectedView()
        {
            viewModel = Factory.IocInstance.Get<DetectorViewModel>();
            InitializeComponent();
            // Assigned after InitializeComponent, so the XAML-declared bindings resolve against
            // this view model.
            BindingContext = viewModel;
        }
    }
}
