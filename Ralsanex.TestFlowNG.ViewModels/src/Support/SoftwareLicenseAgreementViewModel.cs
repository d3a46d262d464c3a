/*
 * Points the software license page at a local HTML file. SourceUrl is fixed at construction as
 * IFileService.GetRoot() plus the page name, the title is read from resources on every get, and
 * ClosePopupCommand is the PopPageCommand from the factory.
 */
using System.Windows.Input;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Ralsanex.TestFlowNG.ViewModels.Helper;

namespace Ralsanex.TestFlowNG.ViewModels.Support
{
    public class SoftwareLicenseAgreementViewModel : BaseViewModel
    {
        /// <summary>
        /// Although not readonly, nothing here reassigns it; the value is appended verbatim to the
        /// root.
        /// </summary>
        private static string licenseAgreementPage = "end_user_license_agreement.html";

        private readonly string sourceUrl;
        private readonly IFileService fileHelper;


        public string SourceUrl
        {
            get
            {
                return sourceUrl;
            }
        }

        public string PageTitle
        {
            get
            {
                return ResourceTestFlowMobile.DORLEREX_SOFTWARE_LICENSE_AGREEMENT_TITLE;
            }
        }

        public ICommand ClosePopupCommand { get; }

        public SoftwareLicenseAgreementViewModel(CommandFactory commandFactory, IFileService fileHelper)
        {
            this.fileHelper = fileHelper;
            // GetRoot is called only once, so a root that changes later is not picked up. The two
            // parts are joined with no separator added.
            this.sourceUrl = fileHelper.GetRoot() + licenseAgreementPage;
            this.ClosePopupCommand = commandFactory.Get<PopPageCommand>();
        }
    }
}
