/*
 * Points the open-source license page at a local HTML file. SourceUrl is built once from the root
 * returned by IFileService.GetRoot plus the fixed file name, and ClosePopupCommand is the
 * PopPageCommand taken from the factory.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using System.Windows.Input;
using Ralsanex.TestFlowNG.ViewModels.Helper;

namespace Ralsanex.TestFlowNG.ViewModels.Support
{
    public class OpenSourceLicenseAgreementViewModel : BaseViewModel
    {
        private static readonly string agreementDoc = "open_source_licenses.html";

        private string pageTitle;
        private string sourceUrl;
        private readonly IFileService fileHelper;

        public ICommand ClosePopupCommand { get; }

        public OpenSourceLicenseAgreementViewModel(CommandFactory commandFactory, IFileService fileHelper)
        {
            this.fileHelper = fileHelper;
            pageTitle = ResourceTestFlowMobile.DORLEREX_OPEN_SOURCE_LICENSE_AGREEMENT_TITLE;
            var root = fileHelper.GetRoot();
            // This is plain concatenation with no separator added, so GetRoot must already end
            // with one; a root of "files/" gives "files/open_source_licenses.html".
            sourceUrl = root + agreementDoc;
            ClosePopupCommand = commandFactory.Get<PopPageCommand>();
        }

        public string PageTitle => this.pageTitle;

        public string SourceUrl => this.sourceUrl;
    }
}
