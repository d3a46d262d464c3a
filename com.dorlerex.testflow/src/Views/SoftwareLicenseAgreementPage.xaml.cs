/*
 * Code-behind for a Xamarin.Forms content page whose layout comes from its paired, compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SoftwareLicenseAgreementPage : ContentPage
    {
        public SoftwareLicenseAgreementPage()
        {
            // Builds the controls declared in XAML; without this call, none of them would appear.
            InitializeComponent ();
        }
    }
}
