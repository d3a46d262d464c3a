/*
 * Xamarin.Forms content view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GroupSubElementsView : ContentView
	{
        public GroupSubElementsView ()
		{
            // Builds the children declared in XAML; without this call the view stays empty.
            this.InitializeComponent ();
		}
    }
}
