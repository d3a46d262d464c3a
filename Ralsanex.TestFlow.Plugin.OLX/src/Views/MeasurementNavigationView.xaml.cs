/*
 * Builds the view's XAML-defined controls and makes a view model obtained through
 * Factory.IocInstance their binding context.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasurementNavigationView
    {
        public MeasurementNavigationView()
        {
            var viewModel = Factory.IocInstance.Get<MeasurementNavigationViewModel>();

            InitializeComponent();

            // Bindings declared in the XAML resolve against this view model.
            BindingContext = viewModel;
        }
    }
}
