/*
 * Drives the login page. The user's email and password live on the shared LoginModel, and this
 * view model re-announces them as its own properties. The login and cancel commands come from the
 * command factory, and the login command is initialized with this instance. RefreshAccounts either
 * completes login at once when an organization is already chosen, or fills a sorted account list
 * and preselects the last used account. CompleteLogin calls LoginService.Login and turns its
 * outcome, or any exception, into a LoginStatus plus an error dialog. Tapping the server
 * configuration command opens the server configuration popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows.Input;
using Ralsanex.Mvvm;
using Ralsanex.Mvvm.Dialog;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Login
{
    public class LoginPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Number of taps handed to TapsMonitor, together with DisplayServerConfigPopup as the
        /// action it runs.
        /// </summary>
        private const int ModifyServerTapsRequired = 10;

        /// <summary>
        /// Property names raised through ChangeProperty and ChainProperty, so bindings must use
        /// these exact strings.
        /// </summary>
        public static readonly string PropertyUserEmail = "UserEmail";
        public static readonly string PropertyPassword = "Password";
        public static readonly string PropertyDisplayMultipleAccounts = "DisplayMultipleAccounts";
        public static readonly string PropertySelectedAccounts = "SelectedAccounts";
        public static readonly string PropertyDisplayAccounts = "DisplayAccounts";
        public static readonly string PropertyDisplayForgotPassword = "DisplayForgotPassword";

        /// <summary>
        /// This is the same instance the LoginService holds, so the email, password and selected
        /// organization written here are what LoginService.Login sends.
        /// </summary>
        protected readonly LoginModel LoginModel;

        private readonly ApplicationStates _appStates;
        private readonly LoginService _loginService;
        private readonly TestFlowDialogService _dialogService;
        private readonly LoginRegistry _loginRegistry;
        private readonly TapsMonitor _tapsMonitor;
        private bool _displayMultipleAccounts;
        private bool displayForgotPassword;
        private ITenant _selectedAccounts;
        private ObservableCollection<ITenant> _displayAccounts;


        public ICommand OnLoginClicked { get; private set; }
        public ICommand OnLoginCancel { get; private set; }
        public ICommand ServerConfiguration { get; private set; }

        public LoginPageViewModel(LoginService loginService, TestFlowDialogService dialogService, ApplicationStates appStates, CommandFactory commandFactory, LoginRegistry loginRegistry)
        {
            _loginService = loginService;
            LoginModel = _loginService.LoginModel;
            _appStates = appStates;
            _dialogService = dialogService;
            _loginRegistry = loginRegistry;

            // The model's email and password notifications are forwarded under this view model's
            // property names, because the UserEmail and Password wrappers never raise events
            // themselves.
            ChainProperty(LoginModel, LoginModel.PropertyUserEmail, PropertyUserEmail);
            ChainProperty(LoginModel, LoginModel.PropertyPassword, PropertyPassword);

            var onLogin = commandFactory.Get<LoginCommand>();
            // The login command receives this view model before it is exposed, so it can reach
            // this instance.
            onLogin.Initialize(this);
            OnLoginClicked = onLogin;
            OnLoginCancel = commandFactory.Get<CancelLoginCommand>();

            _tapsMonitor = new TapsMonitor(ModifyServerTapsRequired, DisplayServerConfigPopup);
            // Each execution of the command reports one tap to the monitor built above.
            ServerConfiguration = new DelegateCommand(_tapsMonitor.Tapped);
        }

        public bool DisplayMultipleAccounts
        {
            get { return _displayMultipleAccounts; }
            private set { ChangeProperty(PropertyDisplayMultipleAccounts, value, ref _displayMultipleAccounts); }
        }

        public bool DisplayForgotPassword
        {
            get { return displayForgotPassword; }
            set { ChangeProperty(PropertyDisplayForgotPassword, value, ref displayForgotPassword); }
        }

        public string UserEmail
        {
            get { return LoginModel.UserEmail; }
            set { LoginModel.UserEmail = value; }
        }

        public string Password
        {
            get { return LoginModel.Password; }
            set { LoginModel.Password = value; }
        }

        private void DisplayServerConfigPopup()
        {
            // The server configuration page is shown by setting the application state's current
            // popup, not by this view model opening it.
            _appStates.CurrentPopupPage = ApplicationStates.PopupPage.ServerConfig;
        }

        /// <summary>
        /// Returns the page to its first state: the account picker and forgot-password option are
        /// hidden and no organization is chosen. Because no organization is chosen, the next
        /// RefreshAccounts builds the account list again instead of going straight to
        /// CompleteLogin.
        /// </summary>
        public void Reset()
        {
            DisplayMultipleAccounts = false;
            DisplayForgotPassword = false;
            LoginModel.SelectedOrganization = null;
        }

        /// <summary>
        /// The service's no-account and gateway-timeout messages return NotRegistered and
        /// GatewayError without any dialog, leaving them to the caller. Any other failure or
        /// exception shows a login-failed dialog and returns NotLoggedIn; success returns LoggedIn.
        /// </summary>
        public LoginStatus CompleteLogin(bool accountCheck)
        {
            var isLoggedIn = false;
            try
            {
                if (!_loginService.Login(out var error, accountCheck))
                {
                    // These are string comparisons against the two constants that
                    // GetLoginFailedErrorMsg passes through unchanged.
                    if (error == LoginService.DORLEREX_NO_ACCOUNT_MSG)
                        return LoginStatus.NotRegistered;

                    if (error == LoginService.GATEWAY_TIMEOUT_ERROR)
                        return LoginStatus.GatewayError;

                    ShowError(error);
                    isLoggedIn = false;
                }
                else
                {
                    // When the stored last user differs and other users have synced jobs, the
                    // service has already started a background cleanup, and this dialog warns
                    // about it.
                    if (_loginService.CheckIfUserDataCleanUpRequired())
                    {
                        _dialogService.ShowDialog(DialogMessage.LoginWarning);
                    }

                    // The login modal is closed only on success, after the warning dialog call.
                    _appStates.PopModalPage();
                    isLoggedIn = true;
                }
            }
            catch (WebException webEx)
            {
                Log.LogError(_loginService, webEx);
                // Connection, name-resolution and timeout failures are reported as no network;
                // every other web status is shown as an invalid email or password.
                if (webEx.Status == WebExceptionStatus.ConnectFailure
                    || webEx.Status == WebExceptionStatus.NameResolutionFailure
                    || webEx.Status == WebExceptionStatus.Timeout)
                {
                    ShowError(ResourceTestFlowMobile.GENERAL_NETWORK_NOT_AVAILABLE);
                }
                else
                {
                    ShowError(ResourceTestFlowMobile.DORLEREX_INVALID_EMAIL_PASSWORD_MSG);
                }

                isLoggedIn = false;
            }
            catch (RegisterSessionException rsex)
            {
                // Session registration failures get their own message; this catch only takes
                // effect because it comes before the general Exception catch.
                Log.LogError(_loginService, rsex);
                ShowError(ResourceTestFlowMobile.GENERAL_REGISTER_SESSION_ERROR_MSG);
                isLoggedIn = false;
            }
            catch (Exception ex)
            {
                Log.LogError(_loginService, ex);
                ShowError(ResourceTestFlowMobile.GENERAL_LOGIN_ERROR_TRY_AGAIN_MSG);
                isLoggedIn = false;
            }

            return isLoggedIn ? LoginStatus.LoggedIn : LoginStatus.NotLoggedIn;
        }

        /// <summary>
        /// Reuses the LoginFailed dialog definition and replaces only its message text with the
        /// given error.
        /// </summary>
        public void ShowError(string errorMsg)
        {
            var message = _dialogService.GetDialogInfo(DialogMessage.LoginFailed);
            message.Message = errorMsg;

            _dialogService.ShowDialog(message);
        }

        public ObservableCollection<ITenant> DisplayAccounts
        {
            get { return _displayAccounts; }
            private set { ChangeProperty(PropertyDisplayAccounts, value, ref _displayAccounts); }
        }

        public ITenant SelectedAccounts
        {
            get { return _selectedAccounts; }
            set
            {
                // ChangeProperty returns true only when the value changed. The model's
                // organization is then looked up by AccountName in the model's account list,
                // giving null when nothing matches.
                if (ChangeProperty(PropertySelectedAccounts, value, ref _selectedAccounts))
                {
                    LoginModel.SelectedOrganization =
                        LoginModel.UserOrganizationAccounts.FirstOrDefault(x => x.AccountName == value.AccountName);
                }
            }
        }

        public LoginStatus RefreshAccounts(bool accountCheck)
        {
            // If only one account Continue Login
            if (LoginModel.SelectedOrganization != null)
            {
                return CompleteLogin(accountCheck);
            }

            // Copies the model's accounts and sorts them by display name; for example, accounts
            // shown as "North" and "East" are listed East, then North.
            var list = new List<ITenant>();
            foreach (var tenant in LoginModel.UserOrganizationAccounts)
            {
                list.Add(tenant);
            }

            var orderedCollection = list.OrderBy(ua => ua.AccountDisplayName);

            DisplayAccounts =
                new ObservableCollection<ITenant>(orderedCollection);

            UserEmail = LoginModel.UserEmail;
            Password = LoginModel.Password;
            // Preselects the first sorted account, which also sets the model's
            // SelectedOrganization; the next lines may replace it with the last used account.
            SelectedAccounts = DisplayAccounts[0];

            // The registry returns an account for this email, or an empty string. That value is
            // matched against AccountName, and when nothing matches the first account stays
            // selected.
            var lastAccount = _loginRegistry.TryGetUserAccount(LoginModel.UserEmail);
            var account = DisplayAccounts.FirstOrDefault(d => d.AccountName == lastAccount);
            SelectedAccounts = account ?? DisplayAccounts[0];

            // Shows the account picker and reports NotLoggedIn. Login finishes on a later call,
            // which finds SelectedOrganization set and goes to CompleteLogin.
            DisplayMultipleAccounts = true;
            return LoginStatus.NotLoggedIn;
        }
    }
}
