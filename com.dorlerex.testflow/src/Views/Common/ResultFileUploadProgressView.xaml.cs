/*
 * Code-behind for a XAML-compiled view whose constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlowNGMobile.App.Views.Common
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ResultFileUploadProgressView : ContentView
	{
		public ResultFileUploadProgressView ()
		{
			// Creates the controls declared in the paired XAML.
			InitializeComponent ();
		}
	}
}
