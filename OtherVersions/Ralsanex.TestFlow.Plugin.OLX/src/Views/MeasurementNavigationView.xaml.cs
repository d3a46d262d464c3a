/*
 * Builds a Xamarin.Forms content view from its compiled XAML and binds it to a view model fetched
 * from the IoC container.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasurementNavigationView : ContentView
    {
        public MeasurementNavigationView()
        {
            // The as cast leaves viewModel null if the container returns an object of a different
            // type.
            MeasurementNavigationViewModel viewModel = Factory.IocInstance.Get<MeasurementNavigationViewModel>() as MeasurementNavigationViewModel;

            InitializeComponent();
            BindingContext = viewModel;
        }

    }
}
