/*
 * Builds a view that resolves a single-wavelength view model from the IoC container, fills its
 * threshold header and minimum/maximum labels with localized text ending in a colon, then binds
 * itself to that model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Ralsanex.TestFlow.Plugin.Opm.Resources;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
     [XamlCompilation(XamlCompilationOptions.Compile)]
     public partial class SingleWavelengthThresholdView : ContentView
    {
        private const string COLON = ":";
        public SingleWavelengthThresholdView()
        {
            var viewModel = Factory.IocInstance.Get<SingleWavelengthViewModel>();
            // InitializeComponent creates the named XAML elements, so it must run before
            // HeaderTitle and the labels are assigned below or they would still be null.
            InitializeComponent();
            HeaderTitle.Text = Opm.Resources.Resources.Thresholds;
            MinimumLabel.Text = Opm.Resources.Resources.Minimum + COLON;
            MaximumLabel.Text = Opm.Resources.Resources.Maximum + COLON;
            BindingContext = viewModel;
        }

    }
}
