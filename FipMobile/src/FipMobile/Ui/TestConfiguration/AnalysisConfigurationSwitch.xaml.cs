/*
 * Keeps a switch control and the TypedValue of an AnalysisConfigurationSwitchViewModel in step:
 * when a new binding context arrives, the switch is set from the view model, and each toggle then
 * writes the new state back.
 */
using Ralsanex.Contract.Models.Fip.TestFlow.Enums;
using Ralsanex.Contract.Models.Fip.TestFlowTest.Calculations.TestConfigurations;
using Ralsanex.Fip.ViewModels.ViewModels.TestConfigurations;
using FipMobile.Ui.Resources.Strings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FipMobile.Ui.TestConfiguration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalysisConfigurationSwitch : ContentView
    {
        private AnalysisConfigurationSwitchViewModel _viewModel;
        public AnalysisConfigurationSwitch()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A binding context of any other type yields null, so later toggles are not saved
            // anywhere.
            _viewModel = BindingContext as AnalysisConfigurationSwitchViewModel;

            if (_viewModel != null)
            {
                // The value is read only when the context changes; later view-model changes are
                // not observed here.
                MySwitch.IsToggled = _viewModel.TypedValue;
            }
        }

        private void SwitchOnToggled(object sender, ToggledEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.TypedValue = e.Value;
            }
        }
    }
}
