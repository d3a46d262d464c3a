/*
 * Stores the current and previous login user in the platform registry under fixed string keys.
 * Every property access reads or writes through to the registry, with an empty string as the
 * default. SetCurrentUser records a user and clears the last sync date when the id or account
 * differs from the stored last user. LogOut copies the current values into the last-user values
 * and then blanks the current ones. Both raise a notification under the UpateCount name so
 * listeners can reread the values.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Services;

namespace Ralsanex.TestFlowNG.ViewModels.Login
{
    public class LoginRegistry : BaseViewModel
    {
        /// <summary>
        /// Raised after SetCurrentUser and LogOut as a general signal that the stored user changed;
        /// no property of that name exists here.
        /// </summary>
        public static readonly string PropertyUpateCount = "UpateCount";

        private static readonly string KeyUserName = "UserName";
        private static readonly string KeyUserAccount = "UserAccount";
        private static readonly string KeyUserAccountName = "UserAccountName";
        private static readonly string KeyUserID = "UserID";

        private static readonly string KeyLastUserAccount = "LastUserAccount";
        private static readonly string KeyLastUserAccountName = "LastUserAccountName";
        private static readonly string KeyLastUserId = "LastUserID";
        private const string KeySyncDateTime = "SyncDateTime";

        /// <summary>
        /// Backing store for every value in this class; nothing is cached in fields, so each read
        /// reflects the registry's current content.
        /// </summary>
        private readonly IPlatformRegistry _registry;

        public LoginRegistry(IPlatformRegistry registry)
        {
            _registry = registry;
        }

        public string LastSyncDate
        {
            // Reads as an empty string when no sync date is stored; SetCurrentUser resets it to
            // empty for a different user.
            get { return _registry.GetValue(KeySyncDateTime, string.Empty); }
            set { _registry.SetValue(KeySyncDateTime, value); }
        }

        //Currnet Login User Account info
        public string UserName
        {
            get { return GetValue(KeyUserName); }
            private set { SetValue(KeyUserName, value); }
        }

        public string UserAccount
        {
            get { return GetValue(KeyUserAccount); }
            private set { SetValue(KeyUserAccount, value); }
        }

        public string UserId
        {
            get { return GetValue(KeyUserID); }
            private set { SetValue(KeyUserID, value); }
        }

        //Last Login user Acccount info
        public string LastUserAccount
        {
            get { return GetValue(KeyLastUserAccount); }
            private set { SetValue(KeyLastUserAccount, value); }
        }

        public string UserAccountName
        {
            get { return GetValue(KeyUserAccountName); }
            private set { SetValue(KeyUserAccountName, value); }
        }

        public string LastUserAccountName
        {
            get { return GetValue(KeyLastUserAccountName); }
            private set { SetValue(KeyLastUserAccountName, value); }
        }

        public string LastUserId
        {
            get { return GetValue(KeyLastUserId); }
            private set { SetValue(KeyLastUserId, value); }
        }

        public void SetCurrentUser(IUser user)
        {
            // Falls back to the user id when there is no first name; for example, an empty
            // FirstName with id "u1" stores "u1".
            UserName = string.IsNullOrEmpty(user.FirstName) ? user.UserId : user.FirstName;
            // UserAccount keeps the display name and UserAccountName keeps the account name. The
            // last-user comparisons here and in IsLastUserIsCurrentUSer use the display name.
            UserAccount = user.Tenant.AccountDisplayName;
            UserAccountName = user.Tenant.AccountName;
            UserId = user.UserId;

            //We dont want to reset time stamp if same user logged in
            if (LastUserId != UserId || LastUserAccount != UserAccount)
            {
                LastSyncDate = string.Empty;
            }

            OnPropertyChanged(PropertyUpateCount);
        }

        /// <summary>
        /// True only when both the account display name and the user id match the values saved at
        /// the last logout. LoginService uses this to skip the data cleanup scan.
        /// </summary>
        public bool IsLastUserIsCurrentUSer()
        {
            return UserAccount == LastUserAccount && UserId == LastUserId;
        }

        private void SetCurrentUserAsLastUser()
        {
            // Keeps the earlier last-user values when no one is logged in, so a second logout does
            // not overwrite them with empty strings.
            if (string.IsNullOrEmpty(UserAccount))
                return;

            LastUserAccount = UserAccount;
            LastUserAccountName = UserAccountName;
            LastUserId = UserId;
        }

        public void LogOut()
        {
            // Must run before the current values are blanked, or the last user would be recorded
            // as empty.
            SetCurrentUserAsLastUser();

            UserName = string.Empty;
            UserAccount = string.Empty;
            UserAccountName = string.Empty;
            UserId = string.Empty;

            OnPropertyChanged(PropertyUpateCount);
        }

        private string GetValue(string key)
        {
            return _registry.GetValue(key, string.Empty);
        }

        private void SetValue(string key, string value)
        {
            _registry.SetValue(key, value);
        }

        /// <summary>
        /// Gives the login page an account to preselect. It returns the current user's UserAccount
        /// when the id matches, else LastUserAccountName when the last id matches, else an empty
        /// string.
        /// </summary>
        public string TryGetUserAccount(string userEmail)
        {
            if (UserId == userEmail)
                return UserAccount;

            if (LastUserId == userEmail)
                return LastUserAccountName;

            return string.Empty;
        }

        /// <summary>
        /// A user counts as valid while a current user id is stored, that is, after SetCurrentUser
        /// with no LogOut since.
        /// </summary>
        public bool IsValidUser()
        {
            return !string.IsNullOrEmpty(UserId);
        }
    }
}
