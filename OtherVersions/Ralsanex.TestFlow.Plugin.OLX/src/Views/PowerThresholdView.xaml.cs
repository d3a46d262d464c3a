/*
 * Xamarin.Forms view code-behind whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PowerThresholdView : ContentView
	{
		public PowerThresholdView()
		{
			// Builds the controls declared in the XAML into this view.
			InitializeComponent();
		}
	}
}
