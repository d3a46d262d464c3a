/*
 * Backs out of login: runs the base execution set up with the Login modal page, then clears the
 * email and password held in the shared login model, and only after that resets the root page to
 * the job list.
 */
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class CancelLoginCommand : CloseModalPageCommand
    {
        readonly LoginModel _loginModel;
        public CancelLoginCommand(ApplicationStates appStates, LoginModel loginModel) : base(appStates, ApplicationStates.ModalPage.Login)
        {
            _loginModel = loginModel;
        }

        protected override void ExecuteInternal(object parameter)
        {
            base.ExecuteInternal(parameter);
            _loginModel.ResetEmailAndPassword();
            //Added navigation to joblist when cancel button of login is clicked 
            AppStates.SetRootPage(ApplicationStates.Page.JobList);
        }

    }
}
