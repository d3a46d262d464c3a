using System;
using Easy.MessageHub;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using AppResources = Ralsanex.TestFlow.Plugin.OLX.Resources.Resources;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncErrorPopupPage
    {
        /// <summary>
        /// Publishes SyncErrorPopupClosed on OK so the synchronization logic can carry on.
        /// </summary>
        private readonly IMessageHub messageHub;

        public SyncErrorPopupPage(IMessageHub messageHub)
        {
            InitializeComponent();
            this.messageHub = messageHub;

            // Text comes from localized resources rather than the XAML.
            LabelTitle.Text = AppResources.SyncJobErrorTitle;
            LabelMessage.Text = AppResources.SyncJobErrorMessage;
            ButtonOk.Text = AppResources.Ok;
        }

        /// <summary>
        /// Keeps the popup open when the user taps outside of it.
        /// </summary>
        /// <returns>Always false.</returns>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        private void ButtonOk_OnClicked(object sender, EventArgs e)
        {
            try
            {
                // The returned task is not awaited, so only a synchronous throw reaches the catch;
                // the event is published at once, before the close animation ends.
                PopupNavigation.Instance.PopAsync(true);
            }
            catch (Exception)
            {

            }
            finally
            {
                // Publish the event so listeners are notified that the popup was closed.
                messageHub.Publish(new SyncErrorPopupClosed());
            }
        }
    }
}
