/*
 * Builds the PDF report edit page from compiled XAML, binds the supplied view model and shows only
 * the toolbar layout for the running platform.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfReportEditPage : ContentPage
    {

        public PdfReportEditPage(PdfReportEditViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;

            // Android gets its own toolbar layout; every other platform, iOS included, falls to
            // the else branch and gets the iOS layout.
            if (Device.RuntimePlatform == Device.Android)
            {                
                toolbarLayoutForAndroid.IsVisible = true;
                toolbarLayoutForiOS.IsVisible = false;
            }
            else
            {
                toolbarLayoutForAndroid.IsVisible = false;
                toolbarLayoutForiOS.IsVisible = true;
            }


        }

    }
}
