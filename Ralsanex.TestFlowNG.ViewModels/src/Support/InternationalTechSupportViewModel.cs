/*
 * Provides the international support page with its title, read from the mobile resources on each
 * access, and a constant web address for the view to display.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Support
{
    public class InternationalTechSupportViewModel : BaseViewModel
    {
        const string sourceUrl = "http://www.techsupport.example/en/contact/technical-support";

        public string PageTitle
        {
            get { return ResourceTestFlowMobile.DORLEREX_TECHNICAL_SUPPORT; }
        }

        public string SourceUrl
        {
            get { return sourceUrl; }
        }
    }
}
