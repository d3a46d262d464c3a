/*
 * Backs the privacy page the same way as the about page. The title always comes from resources,
 * while the source address and busy flag are set only when SynchronizationService says the device
 * is online; otherwise the network-unavailable dialog is shown and SourceUrl stays null.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Support
{
    public class PrivacyViewModel : BaseViewModel
    {
        /// <summary>
        /// The IsBusy setter hands this name to ChangeProperty, so it must match the property name
        /// for bindings to update.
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

        public PrivacyViewModel(TestFlowDialogService dialogService)
        {
            pageTitle = ResourceTestFlowMobile.DORLEREX_PRIVACY_TITLE;
            if(SynchronizationService.Instance.Online)
            {
                // Only true is written here, and nothing in this class resets it. The public
                // setter leaves clearing it to whoever binds to the property.
                IsBusy = true;
                sourceUrl = ResourceTestFlowMobile.PRIVACY_EXFOURL;
            }
            else
            {
                dialogService.ShowDialog(DialogMessage.NetworkNotAvailable);
            }
        }
    }
}
