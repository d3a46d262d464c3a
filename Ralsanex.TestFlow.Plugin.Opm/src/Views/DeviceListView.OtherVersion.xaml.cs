/*
 * Code-behind for a compiled XAML ContentView whose constructor only loads its markup.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeviceListView : ContentView
    {
		public DeviceListView()
		{
			// Builds the child views declared in the XAML; without this call the view stays empty.
			InitializeComponent();
		}
	}
}
