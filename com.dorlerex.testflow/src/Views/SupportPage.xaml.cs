using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
	/// <summary>
	/// Version, support contacts, legal pages and guides; every row binds to the SupportViewModel
	/// set as BindingContext.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SupportPage : ContentPage
	{
		public SupportPage ()
		{
			InitializeComponent ();
		}
	}
}
