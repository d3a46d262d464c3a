/*
 * Xamarin.Forms content view whose XAML-defined label gets its text from the resource class at
 * construction, not from a binding.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoMeasurementAvailableView : ContentView
    {
        public NoMeasurementAvailableView()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates the label field.
            lblNoMeasurementsAvailable.Text = Resources.Resources.NoMeasurements;
        }
    }
}
