/*
 * Shows XAML-defined content and, when its handler fires, opens a fixed web page in the platform
 * browser.
 */
using Ralsanex.TestFlowNGMobile.MobileResources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotLoggedInView : ContentView
    {
        private const string DorlerexURL = @"https://www.vendor.example/testflow";

        public NotLoggedInView()
        {
            InitializeComponent();
        }

        private void OpenDorlerexURL(object sender, System.EventArgs e)
        {
            // The returned task is discarded, so the handler returns without waiting for the
            // browser to open.
            _ = Browser.OpenAsync(DorlerexURL);
        }
    }
}
