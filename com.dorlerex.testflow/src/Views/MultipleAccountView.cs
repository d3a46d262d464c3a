/*
 * Declares a Xamarin.Forms content view whose layout comes from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Ralsanex.TestFlowNGMobile.App.CustomControls;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
	public partial class MultipleAccountView : ContentView
	{
		public MultipleAccountView()
		{
			// Builds the XAML-defined children; named elements stay null until this call.
			InitializeComponent();
		}
	}
}
