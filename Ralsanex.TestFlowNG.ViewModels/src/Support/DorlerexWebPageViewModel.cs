/*
 * Backs the about page: the title always comes from resources, and the source address and busy
 * flag are set only when SynchronizationService reports the device online. When it is offline, the
 * network-unavailable dialog is shown instead.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Support
{
    public class DorlerexWebPageViewModel : BaseViewModel
    {
        /// <summary>
        /// The IsBusy setter passes this name to ChangeProperty, and bindings match change
        /// notifications against it.
        /// </summary>
        public static readonly string PropertyIsBusy = "IsBusy";

        private string pageTitle;
        private string sourceUrl;
        private bool isBusy;

        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                ChangeProperty(PropertyIsBusy, value, ref isBusy);
            }
        }

        public string PageTitle
        {
            get
            {
                return pageTitle;
            }
        }

        public string SourceUrl
        {
            get
            {
                return sourceUrl;
            }
        }

        public DorlerexWebPageViewModel(TestFlowDialogService dialogService)
        {
            pageTitle = ResourceTestFlowMobile.DORLEREX_ABOUT_DORLEREX;
            // When offline, sourceUrl stays null and IsBusy stays false, so the page has no
            // address to show.
            if(SynchronizationService.Instance.Online)
            {
                // This class only ever writes true here. The public setter leaves clearing it to
                // whoever binds to the property.
                IsBusy = true;
                sourceUrl = ResourceTestFlowMobile.AboutEXFOURL;
            }
            else
            {
                dialogService.ShowDialog(DialogMessage.NetworkNotAvailable);
            }
        }
    }
}
