/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from XAML compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleWavelengthPowerView : ContentView
    {
        public SingleWavelengthPowerView()
        {
            // Builds the markup's elements, so named children stay null until this returns.
            InitializeComponent();
        }
    }
}
