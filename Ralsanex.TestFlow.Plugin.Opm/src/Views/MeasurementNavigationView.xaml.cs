/*
 * Builds a Xamarin.Forms view whose XAML bindings resolve against a navigation view model taken
 * from IocInstance.
 */
using static Ralsanex.TestFlow.Plugin.Opm.Factory;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.Opm.Views

{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasurementNavigationView : ContentView
    {
        public MeasurementNavigationView()
        {
            var viewModel = IocInstance.Get<MeasurementNavigationViewModel>();

            InitializeComponent();

            // Set after InitializeComponent, so the elements created from XAML already exist and
            // inherit this context.
            BindingContext = viewModel;
        }
    }
}
