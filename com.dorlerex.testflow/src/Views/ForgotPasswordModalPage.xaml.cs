/*
 * Wraps ForgotPasswordPage in a modal titled with the password-recovery resource and set with
 * fixed bar and background colors. Back navigation is always allowed and runs the close command
 * supplied by the caller.
 */
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNGMobile.App.Views.Common;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    public class ForgotPasswordModalPage : ModalPageBase
    {
        public ForgotPasswordModalPage(ForgotPasswordPage page, CloseModalPageCommand closeModal)
            : base(page, ResourceTestFlowMobile.RECOVER_PASSWORD, true, CustomNavigationPage.AlternateBarColor, Color.White, Color.FromHex("#f2f2f7"))
        {
            CloseCommand = closeModal;
        }

        public override bool CanGoBack()
        {
            return true;
        }

        public override void GoBack()
        {
            // With no close command, GoBack does nothing and the modal stays open.
            if (CloseCommand != null)
            {
                CloseCommand.Execute(null);
            }
        }
    }
}
