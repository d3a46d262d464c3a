/*
 * Performs login, logout and account lookup through IUserAuthentication and keeps the shared
 * LoginModel and LoginRegistry in step with the result. Refresh runs off the UI thread: it reads
 * the login state, validates it and subscribes Logout to the re-login event. A successful Login
 * records the user, marks the model logged in, and through ValidateLogin obtains the job
 * download/upload service once a session token exists. Logout disposes that service and clears the
 * model, registry and authentication. CheckIfUserDataCleanUpRequired scans local job folders for
 * other accounts and, when any has synced jobs, deletes those jobs on a background thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowMobile.SDK;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;
using JobManagerInterface = Ralsanex.TestFlow.JobManager.Client.JobManager;

namespace Ralsanex.TestFlowNG.ViewModels.Login
{
    public class LoginService
    {
        /// <summary>
        /// GetLoginFailedErrorMsg passes these through unchanged, so callers can recognize the two
        /// failures by comparing strings.
        /// </summary>
        public const string GATEWAY_TIMEOUT_ERROR = "Gateway timeout error from server";
        public const string DORLEREX_NO_ACCOUNT_MSG = "Account not exists";

        private readonly ServiceFactory _serviceFactory;
        private readonly IUserAuthentication _authentication;

        /// <summary>
        /// Created in ValidateLogin and disposed in Logout; null means it is not created yet.
        /// </summary>
        private JobDownloadUploadService _jobDownloadUploadService;

        public LoginModel LoginModel { get; private set; }
        public bool IsNewUser { get; set; }

        public LoginRegistry LoginRegistry { get; private set; }
        /// <summary>
        /// Holds the other accounts found by the cleanup check; the background cleanup iterates
        /// whatever list this property holds.
        /// </summary>
        public List<IUser> UserList { get; set; } = new List<IUser>();

        public LoginService(LoginModel loginModel, LoginRegistry loginRegistry, ServiceFactory serviceFactory, IUserAuthentication authentication)
        {
            _serviceFactory = serviceFactory;
            _authentication = authentication;
            LoginModel = loginModel;
            LoginRegistry = loginRegistry;
        }

        public void Refresh()
        {
            // The re-login handler is attached only after the state has been read and validated,
            // so Logout runs whenever authentication later asks for a new login.
            TaskRunner.Current.RunNotOnUiThread(delegate
            {
                LoginModel.IsLoggedIn = _authentication.IsLoggedIn();
                ValidateLogin();
                _authentication.UserReLoginRequire += new EventHandler<EventArgs<IUser>>(OnUserReLoginRequired);
            });
        }

        public void Logout()
        {
            // Returns early when neither the model nor the registry holds a user, which keeps
            // repeated logouts (for example from the re-login event) from touching state a second
            // time; a session found invalid at start still logs its registered user out.
            if (!LoginModel.GetLoggedIn(false) && !LoginRegistry.IsValidUser()) return;

            if (_jobDownloadUploadService != null)
            {
                _jobDownloadUploadService.Dispose();
                _jobDownloadUploadService = null;
            }

            JobHandler.Release();
            // Clears the stored email and password too, unlike a failed Login, which keeps them
            // for another attempt.
            LoginModel.Logout(resetEmailAndPassword: true);
            LoginRegistry.LogOut();
            _authentication.LogOut();
        }

        /// <summary>
        /// Returns the lowercased full name and sets userId to the id. Without a current user both
        /// are empty; with a null first name the id is returned while userId stays empty. For
        /// example, FirstName " Ann " with a null LastName gives "Ann " before trimming, then
        /// "ann".
        /// </summary>
        public string GetUserName(out string userId)
        {
            userId = string.Empty;
            var user = _authentication.CurrentLoginUser;
            if (user == null)
                return string.Empty;

            if (user.FirstName == null)
                return user.UserId;

            userId = user.UserId;
            var name = $"{user.FirstName.Trim()} {user.LastName?.Trim()}".Trim().ToLower();
            return name;
        }

        public bool ValidateLogin()
        {
            // When logged in, the job service is created at most once, and only when a session
            // token exists. When not logged in, Logout clears everything and false is returned.
            if (LoginModel.GetLoggedIn(false))
            {
                if (!string.IsNullOrEmpty(_authentication.ServerSessionToken) /*Not New User case*/ &&
                    _jobDownloadUploadService == null /*Not Initialized JobDownloadUploadService*/)
                    _jobDownloadUploadService = _serviceFactory.Get<JobDownloadUploadService>();
                return true;
            }

            Logout();
            return false;
        }

        public void OnUserReLoginRequired(object sender, EventArgs<IUser> userInfo)
        {
            Logout();
        }

        public bool Login(out string error, bool accountCheck)
        {
            error = string.Empty;
            // Sends the organization, email and password currently held by LoginModel.
            var status = _authentication.LogIn(LoginModel.SelectedOrganization, LoginModel.UserEmail, LoginModel.Password, ServerConfigurationService.ClientName, accountCheck);
            if (!status)
            {
                // Keeps the email and password so the user can retry, and maps the failure reason
                // to a user-facing message.
                LoginModel.Logout(resetEmailAndPassword: false);
                error = GetLoginFailedErrorMsg(_authentication.LoginFailedReason);
                return false;
            }

            var user = _authentication.CurrentLoginUser;
            // Records the user in the registry, which also clears the last sync date when the user
            // or account differs from the last one.
            LoginRegistry.SetCurrentUser(user);
            LoginModel.IsLoggedIn = true;
            ValidateLogin();
            return true;
        }

        public bool CheckIfUserDataCleanUpRequired()
        {
            var allusers = false;

            try
            {
                // Same user as at the last logout, so no folders are scanned and no cleanup is
                // started.
                if (LoginRegistry.IsLastUserIsCurrentUSer())
                {
                    return false;
                }

                Log.LogDebug(this,
                    "IsUserDataCleanUpRequired(): Start");
                var user = _authentication.CurrentLoginUser;

                // Each jobs folder is named after a user id and holds one subfolder per account.
                // The current user's own account folder is dropped from the list, so only other
                // users' or other accounts' data is collected.
                var jobsFolders = Constants.GetUserJobsFolders();
                UserList = new List<IUser>();
                foreach (var folder in jobsFolders)
                {
                    var folderName = Path.GetFileName(folder);
                    var accountExists = Directory.GetDirectories(folder).ToList();
                    if (folderName == user.UserId)
                    {
                        var userAccountFolder = Path.Combine(folder, user.Tenant.AccountName);
                        // Remove compares full path strings, so the combined path must have the
                        // same form Directory.GetDirectories returned.
                        var itemRemoved = accountExists.Remove(userAccountFolder);
                        Log.LogDebug(this,
                            "IsUserDataCleanUpRequired(): " + userAccountFolder + " is Folder removed = " +
                            itemRemoved);
                    }

                    foreach (var acc in accountExists)
                    {
                        var accFolderName = Path.GetFileName(acc);
                        // Each check fills a fresh UserList, so an earlier background cleanup keeps
                        // enumerating its own list.
                        UserList.Add(JobManagerInterface.Factory.CreateUser(folderName, string.Empty, string.Empty,
                            accFolderName));
                    }
                }

                foreach (var ui in UserList)
                {
                    Log.LogDebug(this,
                        "IsUserDataCleanUpRequired(): Checking summary for UserId=" + ui.UserId + " ,Account=" +
                        ui.Tenant.AccountName);
                    // Any synced job in any collected account sets the flag, and the loop goes on
                    // so every account is still logged.
                    var anyJobsSynced = JobManagerInterface.GetLocalJobList(ui).Any(x => x.IsSynced);
                    Log.LogDebug(this,
                        "IsUserDataCleanUpRequired(): Summary has synched jobs or not isAnyJobDeletionRequired=" +
                        anyJobsSynced);

                    if (anyJobsSynced)
                    {
                        allusers = true;
                    }
                }

                if (!allusers)
                {
                    return false;
                }

                Log.LogDebug(this,
                    "CleanUpAndAuthentication: Start");
                //When removing Earlier user create a thread to delete all previous user's asynchronusly
                Log.LogDebug(this,
                    "CleanUpAndAuthentication: IsUserDataCleanUpRequired() is true, OnJobsCleanUpStarting Raised ");
                // The cleanup is started before true is returned, so it may still be running when
                // the caller shows its warning.
                StartUserDataCleanUpInBackground();
                return true;
            }
            catch (Exception)
            {
                // Any failure here, for example a missing folder or no current user, counts as no
                // cleanup required.
                return false;
            }
        }

        private void StartUserDataCleanUpInBackground()
        {
            // A background thread, so it does not keep the process alive at exit.
            var th = new Thread(StartUserDataCleanUp) { IsBackground = true };
            th.Start();
        }

        private void StartUserDataCleanUp()
        {
            Log.LogDebug(this, "StartUserDataCleanUp: Start In Background");
            foreach (var ui in UserList)
            {
                try
                {
                    Log.LogDebug(this,
                        " StartUserDataCleanUp: Get summary for UserId=" + ui.UserId + " ,Account=" +
                        ui.Tenant.AccountName);

                    // Only synced jobs are deleted; unsynced local jobs of those accounts are left
                    // in place.
                    var jobsToDelete = JobManagerInterface.GetLocalJobList(ui).Where(x => x.IsSynced)
                        .Select(x => x.JobId);
                    foreach (var job in jobsToDelete)
                    {
                        try
                        {
                            Log.LogDebug(this,
                                " StartUserDataCleanUp: DeleteLocalJob JobId=" + job);
                            JobManagerInterface.DeleteLocalJob(job, false, ui);
                            Log.LogDebug(this,
                                " StartUserDataCleanUp: Deleted JobId=" + job);
                        }
                        catch (Exception)
                        {
                            // A failed deletion is logged and the loop moves on to the next job.
                            Log.LogDebug(this,
                                "StartUserDataCleanUp:  Error in DeleteLocalJob " + job + " for userId " +
                                ui.UserId);
                            // ignored
                        }
                    }

                    // Opening the log file without append truncates it to empty; this happens once
                    // per processed account when the log folder exists.
                    var logFilePath = Constants.LogFilePath;
                    if (Directory.Exists(Path.GetDirectoryName(logFilePath)))
                    {
                        using (var writer = new StreamWriter(logFilePath, false))
                        {
                            writer.Flush();
                            writer.Close();
                        }
                    }
                }
                catch (Exception)
                {
                    // A failure reading one account's job list skips that account and continues
                    // with the next.
                    Log.LogDebug(this,
                        "StartUserDataCleanUp:  Error while tring to read Summary.Db for" + ui.UserId);
                }
            }
        }

        /// <summary>
        /// Empties the model's account list first, so it stays empty on any failure. The
        /// authentication failure reason is checked before the empty-result case; for example, an
        /// empty reason with zero accounts gives the not-associated message.
        /// </summary>
        public bool RefreshAccounts(out string error)
        {
            error = string.Empty;
            LoginModel.UserOrganizationAccounts = new List<ITenant>();

            var useraccounts = _authentication.GetAccounts(LoginModel.UserEmail, LoginModel.Password).ToList();
            if (!string.IsNullOrEmpty(_authentication.LoginFailedReason))
            {
                error = GetLoginFailedErrorMsg(_authentication.LoginFailedReason);
                return false;
            }

            if (!useraccounts.Any())
            {
                error = ResourceTestFlowMobile.YOUREMAIL_ADDRESS_IS_NOT_ASSOCIATED_WITH_ANY_ACCOUNT;
                return false;
            }

            LoginModel.UserOrganizationAccounts = useraccounts;
            return true;
        }

        /// <summary>
        /// Maps the authentication failure reason to a resource message. Three reasons share the
        /// deactivated message, the two constants pass through unchanged, and any unknown reason
        /// gets the generic failure message.
        /// </summary>
        private static string GetLoginFailedErrorMsg(string loginFailedReason)
        {
            switch (loginFailedReason)
            {
                case "Inactive user":
                    return ResourceTestFlowMobile.YOURACCESS_DEACTIVATED_MSG;

                case "Invalid role":
                    return ResourceTestFlowMobile.YOURACCESS_DEACTIVATED_MSG;

                case "Unable to login":
                    return ResourceTestFlowMobile.GENERAL_UNABLE_TO_LOGIN;

                case "Network not available":
                    return ResourceTestFlowMobile.GENERAL_NETWORK_NOT_AVAILABLE;

                case "Unable to register session":
                    return ResourceTestFlowMobile.YOURACCESS_DEACTIVATED_MSG;

                case "Invalid username or password":
                    return ResourceTestFlowMobile.DORLEREX_INVALID_EMAIL_PASSWORD_MSG;

                case DORLEREX_NO_ACCOUNT_MSG:
                    return DORLEREX_NO_ACCOUNT_MSG;

                case GATEWAY_TIMEOUT_ERROR:
                    return GATEWAY_TIMEOUT_ERROR;

                default:
                    return ResourceTestFlowMobile.MSG_FAILED_TOLOGIN_ERROR_CONTACTEXFO;
            }
        }
    }
}
