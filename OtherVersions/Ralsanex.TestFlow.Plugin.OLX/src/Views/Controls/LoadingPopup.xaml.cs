/*
 * Code-behind for a XAML-defined view, compiled at build time; the constructor builds the view's
 * elements from its markup.
 */
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPopup : ContentView
    {
        public LoadingPopup()
        {
            // Builds the elements declared in the XAML, so named elements are only usable after
            // this call.
            InitializeComponent();
        }
    }
}
