/*
 * A Xamarin.Forms view built from compiled XAML that offers three localized section titles in
 * upper case.
 */
using Ralsanex.Fip.Resources.Properties;
using Ralsanex.Fip2;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FipMobile.Ui.TestConfiguration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalysisConfigurationFilter : ContentView
    {
        public AnalysisConfigurationFilter()
        {
            // Loads the view's XAML; the titles below need no setup because each reads its
            // resource string on access.
            InitializeComponent();
        }

        /// <summary>
        /// Each read upper-cases the resource using the current culture, so the text follows the
        /// active language.
        /// </summary>
        public string InspectionTitle => Ralsanex.Fip.Resources.Properties.Fip.Resources.InspectionTitle.ToUpper();
        public string ContinuityAndPolarityTitle => Ralsanex.Fip.Resources.Properties.Fip.Resources.ContinuityAndPolarityTitle.ToUpper();
        public string ConnectorInformationsTitle => Ralsanex.Fip.Resources.Properties.Fip.Resources.ConnectorInformationsTitle.ToUpper();
    }
}
