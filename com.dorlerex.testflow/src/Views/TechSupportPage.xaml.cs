/*
 * Code-behind for a Xamarin.Forms page whose layout comes entirely from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TechSupportPage : ContentPage
	{
		public TechSupportPage ()
		{
			// Builds the XAML-defined controls; named elements stay null until this runs.
			InitializeComponent ();
		}
	}
}
