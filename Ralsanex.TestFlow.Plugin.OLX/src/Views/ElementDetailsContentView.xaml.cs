/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from XAML compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElementDetailsContentView : ContentView
    {
        public ElementDetailsContentView()
        {
            // Builds the controls declared in the paired XAML; nothing else is set up here.
            InitializeComponent();
        }
    }
}
