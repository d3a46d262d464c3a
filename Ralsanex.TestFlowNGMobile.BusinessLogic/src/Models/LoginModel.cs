/*
 * Holds the user's login state. Email, password and a nullable logged-in flag raise change
 * notifications through ChangeProperty under the names kept in the static fields. Organization
 * accounts and the selected organization are plain properties. Logout always clears the flag and
 * can also clear the credentials.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic.Models
{
    public class LoginModel : NotifierObject
    {
        private string _userEmail;
        private string _password;
        private bool? _isLoggedIn;

        public static readonly string PropertyUserEmail = "UserEmail";

        public static readonly string PropertyPassword = "Password";

        public static readonly string PropertyIsLoggedIn = "IsLoggedIn";

        public string UserEmail
        {
            get => _userEmail;
            set => ChangeProperty(PropertyUserEmail, value, ref _userEmail);
        }

        public string Password
        {
            get => _password;
            set => ChangeProperty(PropertyPassword, value, ref _password);
        }

        public bool? IsLoggedIn
        {
            get => _isLoggedIn;
            set => ChangeProperty(PropertyIsLoggedIn, value, ref _isLoggedIn);
        }

        /// <summary>
        /// When IsLoggedIn is null, the caller's fallback is returned; for example,
        /// GetLoggedIn(true) gives true while the flag is unset.
        /// </summary>
        public bool GetLoggedIn(bool onNullReturnThisValue)
        {
            if (!IsLoggedIn.HasValue)
            {
                return onNullReturnThisValue;
            }
            return IsLoggedIn.Value;
        }

        public List<ITenant> UserOrganizationAccounts { get; set; }

        public ITenant SelectedOrganization { get; set; }

        public void Logout(bool resetEmailAndPassword)
        {
            if (resetEmailAndPassword)
            {
                ResetEmailAndPassword();
            }

            IsLoggedIn = false;
        }

        public void ResetEmailAndPassword()
        {
            UserEmail = "";
            Password = "";
        }

        public string ValidateEmailAndPassword()
        {
            if (String.IsNullOrEmpty(UserEmail)
                || String.IsNullOrEmpty(Password)
                || !Regex.IsMatch(UserEmail, "^([\\w\\.\\-]+)@([\\w\\-]+)(((\\.|\\.\\.\\.)(\\w){2,9})+)$"))
            {
                return ResourceTestFlowMobile.DORLEREX_INVALID_EMAIL_PASSWORD_MSG;
            }

            return String.Empty;
        }
    }
}
