using Ralsanex.TestFlowNG.ViewModels.Login;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Signs the user out and goes back to the job list; with nobody signed in (the menu then reads
    /// "Sign in") it opens the login page.
    /// </summary>
    public class SignoutCommand : ExecutingDelegateCommand
    {
        private readonly LoginService _loginService;
        private readonly ApplicationStates _appStates;

        public SignoutCommand(LoginService loginService, ApplicationStates appStates) : base(true)
        {
            _loginService = loginService;
            _appStates = appStates;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return true;
        }

        protected override void ExecuteInternal(object parameter)
        {
            if (!_loginService.LoginModel.GetLoggedIn(false))
            {
                _appStates.PushModalPage(ApplicationStates.ModalPage.Login);
                return;
            }
            _loginService.Logout();
            _appStates.SetRootPage(ApplicationStates.Page.JobList);
        }
    }
}
