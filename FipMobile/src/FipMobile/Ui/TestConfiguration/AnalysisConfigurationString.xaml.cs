/*
 * Code-behind for a Xamarin.Forms content view whose layout is defined in its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FipMobile.Ui.TestConfiguration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalysisConfigurationString : ContentView
    {
        public AnalysisConfigurationString()
        {
            // Builds the XAML-defined children; they are unavailable before this call.
            InitializeComponent();
        }
    }
}
