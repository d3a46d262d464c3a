/*
 * Logs the user in from the login page and is enabled only while the login model reports no
 * logged-in user. The email and password are validated first, and any message returned is shown
 * without calling the service. The login service then refreshes accounts. With no organization
 * chosen and several accounts, the view model refreshes accounts; otherwise the first account is
 * picked if needed and the login is completed. A NotRegistered result starts a timed retry loop
 * under a first-time progress message. Initialize must supply the page view model before Execute.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Login;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Command to login
    /// </summary>
    public class LoginCommand : ExecutingDelegateCommand
    {
        /// <summary>
        /// The loops run from 0 to this value inclusive, giving 10 attempts, each after a 10-second
        /// sleep, so up to about 100 seconds pass before giving up.
        /// </summary>
        private const int MAX_LOGIN_RETRY_ATTEMPT_COUNT = 9;
        private readonly LoginModel _loginModel;
        private readonly LoginService _loginService;
        private readonly TestFlowDialogService _dialogService;
        private LoginPageViewModel _loginViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginCommand"/> class and hooks
        /// the property changed events to update the command CanExecute.
        /// </summary>
        public LoginCommand( LoginService loginService, TestFlowDialogService dialogService)
            : base(true)
        {
            _loginService = loginService;
            _loginModel = _loginService.LoginModel;
            _dialogService = dialogService;

            // CanExecute is re-queried whenever the model's logged-in state changes, so the
            // command disables once the model reports a login.
            _loginModel.PropertyChanged += LoginModelOnPropertyChanged;
        }


        public void Initialize(LoginPageViewModel loginViewModel)
        {
            _loginViewModel = loginViewModel;
        }

        

        /// <summary>
        /// On the logged in property changed, update the can execute of the command
        /// </summary>
        private void LoginModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == LoginModel.PropertyIsLoggedIn)
            {
                RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Command can execute where not logged in
        /// </summary>
        protected override bool CanExecuteInternal(object parameter)
        {
            return !_loginModel.GetLoggedIn(true);
        }

        /// <summary>
        /// Execute the command.
        /// Validate and register.
        /// </summary>
        protected override void ExecuteInternal(object parameter)
        {
            // Validate and register
            var validResult = _loginModel.ValidateEmailAndPassword();
            // A null or empty result means the email and password passed validation; anything else
            // is the message to show.
            if (!string.IsNullOrEmpty(validResult))
            {
                _loginViewModel.ShowError(validResult);
                return;
            }

            UserAuthenticationAsync();
        }

        /// <summary>
        /// Rather than directly running the validate and register
        /// method run this method that goes into a thread and shows the user
        /// that we are logging them in
        /// </summary>
        private void UserAuthenticationAsync()
        {
            // Every step here, including the ten-second sleeps, runs on the thread that called
            // Execute.
            try
            {
                using (IProgressHandle progress = _dialogService.DisplayProgress(ResourceTestFlowMobile.GENERAL_LOGIN_MESSAGE))
                {
                    string loginErrorMessage;

                    if (!_loginService.RefreshAccounts(out loginErrorMessage))
                    {
                        // Closes the login progress and waits for it before showing the error.
                        progress.DisposeAndWait();
                        _loginViewModel.ShowError(loginErrorMessage);
                    }
                    else
                    {
                        // The view model's account refresh is used only when no organization is
                        // chosen and more than one account exists. A single account, no accounts,
                        // or an already chosen organization all take the else branch.
                        if (_loginModel.SelectedOrganization == null && _loginModel.UserOrganizationAccounts.Count > 1)
                        {
                            var loginRefreshStatus = _loginViewModel.RefreshAccounts(true);
                            if (loginRefreshStatus == LoginStatus.NotRegistered)
                            {
                                progress.DisposeAndWait();
                                using (_dialogService.DisplayProgress(ResourceTestFlowMobile.GENERAL_FIRST_TIME_LOGIN_MESSAGE))
                                {
                                    var status = LoginStatus.NotLoggedIn;
                                    // The loop stops at the first status that is not GatewayError;
                                    // any such status, successful or not, ends the loop with no
                                    // message shown here.
                                    for (int i = 0; i <= MAX_LOGIN_RETRY_ATTEMPT_COUNT; i++)
                                    {
                                        Thread.Sleep(10000);
                                        status = _loginViewModel.RefreshAccounts(false);
                                        if (status != LoginStatus.GatewayError)
                                        {
                                            break;
                                        }
                                    }

                                    // Only ten gateway errors in a row lead to the try-again
                                    // message.
                                    if (status == LoginStatus.GatewayError)
                                    {
                                        _loginViewModel.ShowError(ResourceTestFlowMobile
                                            .GENERAL_LOGIN_ERROR_TRY_AGAIN_MSG);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (_loginModel.SelectedOrganization == null)
                            {
                                // With an empty account list, First throws
                                // InvalidOperationException, which the catch below turns into the
                                // try-again message.
                                _loginModel.SelectedOrganization = _loginModel.UserOrganizationAccounts.First();
                            }

                            // The first completion passes true and the retries pass false; only
                            // NotRegistered leads to retrying.
                            var loginStatus = _loginViewModel.CompleteLogin(true);

                            if (loginStatus == LoginStatus.NotRegistered)
                            {
                                progress.DisposeAndWait();
                                using (_dialogService.DisplayProgress(ResourceTestFlowMobile.GENERAL_FIRST_TIME_LOGIN_MESSAGE))
                                {
                                    var status = LoginStatus.NotLoggedIn;
                                    for (int i = 0; i <= MAX_LOGIN_RETRY_ATTEMPT_COUNT; i++)
                                    {
                                        Thread.Sleep(10000);
                                        status = _loginViewModel.CompleteLogin(false);
                                        if (status != LoginStatus.GatewayError)
                                        {
                                            break;
                                        }
                                    }

                                    if (status == LoginStatus.GatewayError)
                                    {
                                        _loginViewModel.ShowError(ResourceTestFlowMobile
                                            .GENERAL_LOGIN_ERROR_TRY_AGAIN_MSG);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception, whether from the service, the view model or the account
                // selection, is logged and shown only as the generic try-again message.
                Log.LogError(this, exception);
                _loginViewModel.ShowError(ResourceTestFlowMobile.GENERAL_LOGIN_ERROR_TRY_AGAIN_MSG);
            }
            finally
            {
                // Runs after success, failure and exceptions alike, so the enabled state is read
                // again once the attempt ends.
                RaiseCanExecuteChanged();
            }
        }

    }
}
