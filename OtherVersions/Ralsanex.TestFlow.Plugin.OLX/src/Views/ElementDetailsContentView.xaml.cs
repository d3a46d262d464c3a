/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from build-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
        [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElementDetailsContentView : ContentView
	{
		public ElementDetailsContentView ()
		{
			// Builds the XAML-declared child elements; they don't exist before this runs.
			InitializeComponent ();
		}
	}
}
