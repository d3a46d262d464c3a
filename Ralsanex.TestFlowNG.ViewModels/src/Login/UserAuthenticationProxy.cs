/*
 * Implements IUserAuthentication by forwarding every member to the object returned by
 * JobManager.GetAuthentication at the moment of each call. No instance is kept, so each property
 * read, method call and event subscription goes to whatever that call returns at the time.
 */
using System;
using System.Collections.Generic;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlowNG.ViewModels.Login
{
    public class UserAuthenticationProxy : IUserAuthentication
    {
        public event EventHandler<EventArgs<IUser>> UserReLoginRequire
        {
            // A handler is attached to the object current when added, and removal goes to the
            // object current when removed, so it is detached only if both calls reach the same
            // object.
            add { DoAction(authentication => authentication.UserReLoginRequire += value); }
            remove { DoAction(authentication => authentication.UserReLoginRequire -= value); }
        }

        public event EventHandler<EventArgs> TokenRefreshed
        {
            add { DoAction(authentication => authentication.TokenRefreshed += value); }
            remove { DoAction(authentication => authentication.TokenRefreshed -= value); }
        }

        public IUser CurrentLoginUser => DoFunc(authentication => authentication.CurrentLoginUser);
        public string ServerSessionToken => DoFunc(authentication => authentication.ServerSessionToken);
        public string AccessToken => DoFunc(authentication => authentication.AccessToken);
        public string LoginFailedReason => DoFunc(authentication => authentication.LoginFailedReason);

        public IEnumerable<ITenant> GetAccounts(string userId, string password)
        {
            return DoFunc(authentication => authentication.GetAccounts(userId, password));
        }

        public bool LogIn(ITenant tenant, string userId, string password, string clientName, bool accountCheck)
        {
            return DoFunc(authentication => authentication.LogIn(tenant, userId, password, clientName, accountCheck));
        }

        public bool LogOut()
        {
            return DoFunc(authentication => authentication.LogOut());
        }

        public bool IsLoggedIn()
        {
            return DoFunc(authentication => authentication.IsLoggedIn());
        }

        private void DoAction(Action<IUserAuthentication> action)
        {
            action.Invoke(GetAuthentication());
        }

        private T DoFunc<T>(Func<IUserAuthentication, T> func)
        {
            return func.Invoke(GetAuthentication());
        }

        /// <summary>
        /// Fetched on every use rather than held, so if JobManager starts returning a different
        /// object, the next call uses it.
        /// </summary>
        private IUserAuthentication GetAuthentication()
        {
            return JobManager.GetAuthentication();
        }
    }
}
