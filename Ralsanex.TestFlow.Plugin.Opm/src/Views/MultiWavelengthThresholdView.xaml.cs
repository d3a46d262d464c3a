/*
 * Code-behind for a XAML view that sets its header to a localized thresholds string and binds to a
 * container-resolved MultiWavelengthViewModel.
 */
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiWavelengthThresholdView : ContentView
    {
        public MultiWavelengthThresholdView()
        {
            InitializeComponent();
            // HeaderTitle exists only after InitializeComponent builds the XAML tree, so this
            // assignment must follow that call.
            HeaderTitle.Text = Ralsanex.TestFlow.Plugin.Opm.Resources.Resources.Thresholds;
            BindingContext = Factory.IocInstance.Get<MultiWavelengthViewModel>();
        }
    }
}
