using Ralsanex.TestFlowNG.ViewModels.Login;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Signs the user out and goes back to the job list.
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
            _loginService.Logout();
            _appStates.SetRootPage(ApplicationStates.Page.JobList);
        }
    }
}
