/*
 * Talks to the sign-in service over one shared HttpClient. Post sends JSON to the IAM address
 * under v1 and leaves a reason in LoginFailedReason when it fails, and GetAccounts, LogIn and
 * LogOut build on it. The signed-in user is cached in currentUser and mirrored to the session
 * file; CurrentLoginUser loads it lazily from the file, and each change of the user is made under
 * syncRoot together with the file write or delete. IsLoggedIn checks the session with the service
 * and either takes in a renewed access token or, on 401, drops the session through
 * SessionRejected, which raises UserReLoginRequire.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.JobManager.Client
{
    /// <summary>
    /// Signs the user in and out at the sign-in service ({IAM}/v1/...) and keeps the session in a file,
    /// so a restarted application is still signed in. A session the servers reject asks for a new login.
    /// </summary>
    internal class UserAuthentication : IUserAuthentication
    {
        /// <summary>
        /// Reason left after a transport failure or timeout when calling the sign-in service.
        /// </summary>
        private const string NetworkNotAvailable = "Network not available";

        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private readonly object syncRoot = new object();
        /// <summary>
        /// A factory that is called at every request, so a changed IAM address applies from the
        /// next call on.
        /// </summary>
        private readonly Func<UserAuthenticationOptions> options;
        private UserBasicInformation currentUser;

        public UserAuthentication(Func<UserAuthenticationOptions> options)
        {
            this.options = options;
        }

        public event EventHandler<EventArgs<IUser>> UserReLoginRequire;

        public event EventHandler<EventArgs> TokenRefreshed;

        public IUser CurrentLoginUser
        {
            get
            {
                // When there is no session file, currentUser stays null, so the file is checked
                // again on each read until someone signs in.
                lock (syncRoot)
                    return currentUser ?? (currentUser = ReadSession());
            }
        }

        public string ServerSessionToken => CurrentLoginUser?.ServerSessionToken;

        public string AccessToken => CurrentLoginUser?.IAMToken;

        public string LoginFailedReason { get; private set; } = string.Empty;

        public IEnumerable<ITenant> GetAccounts(string user, string password)
        {
            // Any failure returns an empty list with LoginFailedReason saying why. A successful
            // answer without an accounts array also gives an empty list, but with no reason set.
            var answer = Post("accounts", new JObject { ["userId"] = user, ["password"] = password }, null);
            if (answer == null)
                return new List<ITenant>();
            return (answer["accounts"] as JArray ?? new JArray())
                .Select(a => (ITenant)new Tenant { AccountName = (string)a["accountName"], AccountDisplayName = (string)a["accountDisplayName"] })
                .ToList();
        }

        public bool LogIn(ITenant tenant, string userId, string password, string clientName, bool accountCheck)
        {
            if (accountCheck)
            {
                var accounts = GetAccounts(userId, password).ToList();
                // Post resets LoginFailedReason, so a non-empty reason here means the account
                // request itself failed; the login request is then never sent.
                if (!string.IsNullOrEmpty(LoginFailedReason))
                    return false;
                // A null tenant fails the check. For example, with accounts A and B and tenant C,
                // the result is "Account not exists".
                if (tenant == null || accounts.All(a => a.AccountName != tenant.AccountName))
                {
                    LoginFailedReason = "Account not exists";
                    return false;
                }
            }
            var answer = Post("login", new JObject
            {
                ["userId"] = userId,
                ["password"] = password,
                ["accountName"] = tenant?.AccountName,
                ["clientName"] = clientName
            }, null);
            if (answer == null)
                return false;
            // Each login creates a fresh local id. The user and account fields are read from the
            // answer's user and account objects.
            var user = new UserBasicInformation
            {
                ObjectUniqueIdentifier = Guid.NewGuid(),
                UserId = (string)answer["user"]["userId"],
                FirstName = (string)answer["user"]["firstName"],
                LastName = (string)answer["user"]["lastName"],
                IAMToken = (string)answer["accessToken"],
                ServerSessionToken = (string)answer["sessionToken"],
                Tenant = new Tenant { AccountName = (string)answer["account"]["accountName"], AccountDisplayName = (string)answer["account"]["accountDisplayName"] }
            };
            // The cache and the file are replaced in one locked step, so a concurrent
            // CurrentLoginUser sees either the old user or the new one.
            lock (syncRoot)
            {
                currentUser = user;
                WriteSession(user);
            }
            return true;
        }

        public bool LogOut()
        {
            // The token is read before the session is dropped, because ServerSessionToken goes
            // through CurrentLoginUser and would be null afterwards.
            var token = ServerSessionToken;
            lock (syncRoot)
            {
                currentUser = null;
                if (File.Exists(Constants.SessionFilePath))
                    File.Delete(Constants.SessionFilePath);
            }
            // The service is told only after the local session is gone, and its answer is ignored,
            // so a local logout succeeds even without a network.
            if (!string.IsNullOrEmpty(token))
                Post("logout", new JObject(), token);
            return true;
        }

        /// <summary>
        /// Signed in when a session is kept and the sign-in service does not reject it; while the
        /// service cannot be reached the kept session counts. A renewed access token is taken in.
        /// </summary>
        public bool IsLoggedIn()
        {
            // The cast holds because currentUser is typed UserBasicInformation and is filled only
            // by ReadSession or LogIn.
            var user = (UserBasicInformation)CurrentLoginUser;
            if (user == null)
                return false;
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, Address("session")))
                {
                    request.Headers.Add("TFS_AUTH_TOKEN", user.ServerSessionToken);
                    using (var response = Client.SendAsync(request).GetAwaiter().GetResult())
                    {
                        // Only 401 counts as a rejection. Other error statuses, such as 500, keep
                        // the user signed in, as does a network error caught below.
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            SessionRejected();
                            return false;
                        }
                        if (!response.IsSuccessStatusCode)
                            return true;
                        var accessToken = (string)JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult())["accessToken"];
                        // When no token comes back, or it equals the kept one, nothing changes and
                        // no event is raised.
                        if (!string.IsNullOrEmpty(accessToken) && accessToken != user.IAMToken)
                        {
                            lock (syncRoot)
                            {
                                user.IAMToken = accessToken;
                                WriteSession(user);
                            }
                            // Raised after the lock is released, so handlers run without holding
                            // syncRoot.
                            TokenRefreshed?.Invoke(this, EventArgs.Empty);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException)
            {
            }
            return true;
        }

        /// <summary>
        /// A server refused the session: it is dropped and a new login is asked for.
        /// </summary>
        internal void SessionRejected()
        {
            IUser user;
            lock (syncRoot)
            {
                // The user is read and cleared in one locked step, so two rejections at the same
                // time raise the event only once.
                user = currentUser;
                currentUser = null;
                if (File.Exists(Constants.SessionFilePath))
                    File.Delete(Constants.SessionFilePath);
            }
            // Raised outside the lock, and not at all when no one was signed in.
            if (user != null)
                UserReLoginRequire?.Invoke(this, new EventArgs<IUser>(user));
        }

        private string Address(string route)
        {
            // A trailing slash is trimmed so an address ending in "/" still gives one separator
            // before v1. A null options value or address leaves a path that starts with "/v1/".
            return $"{options()?.IAMServerAddress?.TrimEnd('/')}/v1/{route}";
        }

        /// <summary>
        /// The answer of the sign-in service, or null with LoginFailedReason set.
        /// </summary>
        private JObject Post(string route, JObject body, string sessionToken)
        {
            // Cleared first, so the reason describes only the most recent Post.
            LoginFailedReason = string.Empty;
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, Address(route)))
                {
                    request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
                    if (sessionToken != null)
                        request.Headers.Add("TFS_AUTH_TOKEN", sessionToken);
                    using (var response = Client.SendAsync(request).GetAwaiter().GetResult())
                    {
                        var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        // Tested before parsing, so a 504 is reported even when its body is not
                        // JSON.
                        if (response.StatusCode == System.Net.HttpStatusCode.GatewayTimeout)
                        {
                            LoginFailedReason = "Gateway timeout error from server";
                            return null;
                        }
                        // An empty body becomes an empty object, so an error status with no body
                        // still yields the reason "Unable to login".
                        var answer = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                        if (!response.IsSuccessStatusCode)
                        {
                            LoginFailedReason = (string)answer["reason"] ?? "Unable to login";
                            return null;
                        }
                        return answer;
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException)
            {
                // Only transport failures and timeouts (HttpClient reports a timeout as
                // OperationCanceledException) become a reason; other exceptions pass on to the
                // caller.
                LoginFailedReason = NetworkNotAvailable;
                return null;
            }
        }

        private static UserBasicInformation ReadSession()
        {
            // No file means no one is signed in.
            if (!File.Exists(Constants.SessionFilePath))
                return null;
            var session = JObject.Parse(File.ReadAllText(Constants.SessionFilePath));
            return new UserBasicInformation
            {
                ObjectUniqueIdentifier = (Guid)session["id"],
                UserId = (string)session["userId"],
                FirstName = (string)session["firstName"],
                LastName = (string)session["lastName"],
                IAMToken = (string)session["accessToken"],
                ServerSessionToken = (string)session["sessionToken"],
                Tenant = new Tenant { AccountName = (string)session["accountName"], AccountDisplayName = (string)session["accountDisplayName"] }
            };
        }

        private static void WriteSession(UserBasicInformation user)
        {
            // The folder is created first so the first login on a fresh device can write the file.
            Directory.CreateDirectory(Path.GetDirectoryName(Constants.SessionFilePath));
            // The keys are the ones ReadSession expects; renaming a key on only one side loses the
            // session at the next start.
            File.WriteAllText(Constants.SessionFilePath, new JObject
            {
                ["id"] = user.ObjectUniqueIdentifier,
                ["userId"] = user.UserId,
                ["firstName"] = user.FirstName,
                ["lastName"] = user.LastName,
                ["accessToken"] = user.IAMToken,
                ["sessionToken"] = user.ServerSessionToken,
                ["accountName"] = user.Tenant.AccountName,
                ["accountDisplayName"] = user.Tenant.AccountDisplayName
            }.ToString());
        }
    }
}
