/*
 * Displays a placeholder view and sets its label text from the plugin's resource strings after
 * loading the XAML.
 */
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoMeasurementAvailableView : ContentView
    {
        public NoMeasurementAvailableView()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the named label assigned here.
            lblNoMeasurementsAvailable.Text = OLX.Resources.Resources.NoMeasurements;
        }
    }
}
