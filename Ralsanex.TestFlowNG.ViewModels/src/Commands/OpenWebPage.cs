/*
 * Keeps a URL set by Initialize, which also enables the command. On execution it hands that URL to
 * the external communication service to open, and the command parameter is ignored.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Helper;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Opens the web page set by Initialize in the browser.
    /// </summary>
    public class OpenWebPage : DelegateCommand
    {
        private readonly IExternalCommunicationService technicalSupportHelper;
        private string urlAddress;

        public OpenWebPage(IExternalCommunicationService technicalSupportHelper)
        {
            this.technicalSupportHelper = technicalSupportHelper;
        }

        public void Initialize(string url)
        {
            urlAddress = url;
            ChangeCanExecute(true);
        }

        public override void Execute(object parameter)
        {
            // urlAddress is whatever the last Initialize call stored; before any call it is null.
            technicalSupportHelper.OpenPage(urlAddress);
        }
    }
}
