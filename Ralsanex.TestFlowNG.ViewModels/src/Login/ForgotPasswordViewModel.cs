/*
 * Backs the password recovery page. When the synchronization service reports online, it marks the
 * page busy and exposes the configured recovery address as SourceUrl. When offline, it shows a
 * network error dialog off the UI thread and then closes the modal page. IsBusy raises change
 * notification through ChangeProperty.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Ralsanex.TestFlow.Utility.Network;

namespace Ralsanex.TestFlowNG.ViewModels.Login
{
    public class ForgotPasswordViewModel : BaseViewModel
    {
        public static readonly string PropertyIsBusy = nameof(IsBusy);

        private string pageTitle;
        private string sourceUrl;
        private bool isBusy;

        public ForgotPasswordViewModel(CloseModalPageCommand closeModal, TestFlowDialogService dialogService, ServerConfigurationService serverConfigService)
        {
            pageTitle = ResourceTestFlowMobile.RECOVER_PASSWORD;
            if (SynchronizationService.Instance.Online)
            {
                IsBusy = true;
                // SourceUrl is set only on this branch, so it stays null when offline.
                sourceUrl = serverConfigService.Current.IAMForgotPasswordAddress;
            }
            else
            {
                // The dialog wait and the close run off the UI thread, so the constructor returns
                // without blocking; a null closeModal skips the close.
                TaskRunner.Current.RunNotOnUiThread(() =>
                {
                    dialogService.ShowDialogAndWait(DialogMessage.PasswordRecoveryNetworkError);
                    closeModal?.Execute(null);
                });
            }
        }

        public bool IsBusy
        {
            get => isBusy;
            set => ChangeProperty(PropertyIsBusy, value, ref isBusy);
        }

        public string PageTitle => pageTitle;
        public string SourceUrl => sourceUrl;
    }
}
