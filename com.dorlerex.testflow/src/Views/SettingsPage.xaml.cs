/*
 * Each time the page appears it trims its settings table: when the bound settings view model
 * reports a logged-in user, the local-report rows and footer are dropped, and the sections for the
 * other platform are removed so that only Android or iOS rows stay.
 */
using Ralsanex.TestFlowNG.ViewModels.Settings;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            NavigationPage.SetBackButtonTitle(this, ResourceTestFlowMobile.GENERAL_BACK);
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // If the binding context is not a SettingsViewModel, the login-based trimming is
            // skipped, but the platform trimming below still runs.
            if (BindingContext is SettingsViewModel settingsVm)
            {
                if(settingsVm.IsLoggedIn)
                {
                    SectionAndroidReport.Remove(LocalReport);
                    SectioniOSReport.Remove(LocalReporting_iOS);
                    // The footer text is cleared on the view model as well as the footer cell
                    // being removed.
                    settingsVm.LocalReportFooter = string.Empty;
                    SectionAndroidReport.Remove(AndroidLocalReportFooter);
                }
                else
                {
                    settingsVm.LocalReportFooter = ResourceTestFlowMobile.SHOW_REPORTING_FOOTER_TEXT;
                }
            }

            // Only Android and iOS prune sections; any other runtime platform keeps them all.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    {
                        customTableView.Root.Remove(SectioniOS);
                        customTableView.Root.Remove(SectioniOSReport);
                        break;
                    }
                case Device.iOS:
                    {
                        customTableView.Root.Remove(SectionAndroid);
                        customTableView.Root.Remove(SectionAndroidReport);
                        break;
                    }
            }
        }
    }
}
