/*
 * Shows a modal popup with localized sync-error text and one OK button. Tapping the background
 * does not close it. Pressing OK starts the popup's dismissal and publishes SyncErrorPopupClosed
 * on the injected message hub.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralsanex.TestFlow.Plugin.OLX.Events;
using Easy.MessageHub;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncErrorPopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        private readonly IMessageHub messageHub;

        public SyncErrorPopupPage(IMessageHub messageHub)
        {
            InitializeComponent();
            this.messageHub            = messageHub;

            LabelTitle.Text         = OLX.Resources.Resources.SyncJobErrorTitle;
            LabelMessage.Text       = OLX.Resources.Resources.SyncJobErrorMessage;
            ButtonOk.Text           = OLX.Resources.Resources.Ok;
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the background is tapped, so OK is the
            // only way out.
            return false;
        }

        private void ButtonOk_OnClicked(object sender, EventArgs e)
        {
            try
            {
                // PopAsync is not awaited, so the catch covers only exceptions thrown while
                // starting the pop.
                PopupNavigation.Instance.PopAsync(true);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Placed in finally so the closed event is published even if PopAsync throws.
                this.messageHub.Publish(new SyncErrorPopupClosed());
            }
        }
        
    }
}
