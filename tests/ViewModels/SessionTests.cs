/*
 * These tests drive sign-in, sign-out, session expiry at start, the hidden server configuration
 * popup, a refused password and the choice of subscription plan, all through view models of a
 * shared ViewModelsHost. The constructor takes the host for the fixture, and For clears the
 * dialogs it recorded. Each test acts through commands and properties, then polls with WaitUntil
 * until background work catches up. Tests that change server data files or the re-login handler
 * put them back in finally blocks, because the host and fixture outlive each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Login;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using TestFlowMobile.Tests.JobManager;
using Xunit;

namespace TestFlowMobile.Tests.ViewModels
{
    /// <summary>Sign in and out through the login page and side menu view models.</summary>
    [Collection("JobManager")]
    public class SessionTests : IDisposable
    {
        /// <summary>
        /// For keeps one static host, so pages, sign-in state and registry values can carry over
        /// from the previous test.
        /// </summary>
        private readonly ViewModelsHost host;
        private readonly JobManagerFixture fixture;

        public SessionTests(JobManagerFixture fixture)
        {
            this.fixture = fixture;
            host = ViewModelsHost.For(fixture);
        }

        /// <summary>
        /// Release closes open pages, signs this user out and signs the fixture's user back in for
        /// the other tests of the JobManager collection.
        /// </summary>
        public void Dispose() => host.Release();

        [Fact]
        public void UserSignsInThenOut()
        {
            // SignIn returns at once when this user is already signed in, so the test may start
            // from a kept session.
            host.SignIn();
            Assert.Equal(ViewModelsHost.User, host.Get<LoginRegistry>().UserId);
            Assert.Equal("Northfield Networks", host.Get<SideMenuViewModel>().UserAccount);

            host.Get<SideMenuViewModel>().SignOutClicked.Execute(null);
            // IsLoggedIn is nullable, and comparing it with false means an unknown state does not
            // count as signed out.
            ViewModelsHost.WaitUntil(() => host.Get<LoginModel>().IsLoggedIn == false, "signed out");
            Assert.Equal(ApplicationStates.Page.JobList, host.States.SelectedPage);
        }

        [Fact]
        public void SessionClosedByTheServersSignsTheUserOutAtStart()
        {
            host.SignIn();
            var authentication = host.Get<IUserAuthentication>();
            // The phone starts again: the registry holds the user of its last run, the servers have
            // closed the kept session meanwhile, and no re-login handler is attached yet.
            var registry = new LoginRegistry(new MemoryRegistry());
            registry.SetCurrentUser(authentication.CurrentLoginUser);
            // Closing the session in the servers' sign-in store makes the kept token stale; the
            // assert requires that the session was still open.
            Assert.True(new global::Servers.SignInStore(Path.Combine(fixture.DataFolder, "servers")).CloseSession(authentication.ServerSessionToken));
            var running = host.Get<LoginService>();
            // The running service's handler is detached so that only the new service reacts to the
            // re-login event; the finally block attaches it again.
            authentication.UserReLoginRequire -= running.OnUserReLoginRequired;
            var start = new LoginService(new LoginModel(), registry, host.Get<ServiceFactory>(), authentication);
            try
            {
                start.Refresh();
                Assert.False(start.LoginModel.GetLoggedIn(true));
                // Signed out as by the menu: the login page preselects the user's last account.
                Assert.False(registry.IsValidUser());
                Assert.Equal("northfield", registry.TryGetUserAccount(ViewModelsHost.User));
            }
            finally
            {
                authentication.UserReLoginRequire -= start.OnUserReLoginRequired;
                authentication.UserReLoginRequire += running.OnUserReLoginRequired;
            }
        }

        [Fact]
        public void HiddenServerConfigurationOpensAfterTenTaps()
        {
            var login = host.Get<LoginPageViewModel>();
            // Nine taps must leave the popup closed; only the tenth opens it.
            for (var tap = 0; tap < 9; tap++)
                login.ServerConfiguration.Execute(null);
            Assert.Equal(ApplicationStates.PopupPage.None, host.States.CurrentPopupPage);
            login.ServerConfiguration.Execute(null);
            Assert.Equal(ApplicationStates.PopupPage.ServerConfig, host.States.CurrentPopupPage);
            var servers = host.Get<ServerConfigViewModel>();
            // The host renames the current configuration to Tests when it points every server
            // address at the fixture.
            Assert.Equal("Tests", servers.Configuration);
            servers.Close();
            Assert.Equal(ApplicationStates.PopupPage.None, host.States.CurrentPopupPage);
            // This address comes from the IAMForgotPasswordAddress the host sets in that
            // configuration.
            Assert.EndsWith("/iam/forgot-password", host.Get<ForgotPasswordViewModel>().SourceUrl);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            // Signing out first gives a login page in a signed-out state, whatever the previous
            // test left.
            host.SignOut();
            var login = host.Get<LoginPageViewModel>();
            login.UserEmail = ViewModelsHost.User;
            login.Password = "wrong";
            login.OnLoginClicked.Execute(null);
            // The scripted dialog service records each dialog in Shown and answers it with Ok, so
            // the refusal can be awaited there.
            ViewModelsHost.WaitUntil(() => host.Dialogs.Shown.Contains(DialogMessage.LoginFailed), "login refused");
            Assert.False(host.Get<LoginModel>().GetLoggedIn(false));
        }

        [Fact]
        public void SubscriptionPlanIsExpiredUnlessTheAccountHasAnActivePlan()
        {
            host.SignIn();
            Assert.Equal("Expired", Plan().Status);

            // Of the account's plans, the active one that started first counts.
            var plans = Path.Combine(fixture.DataFolder, "servers", "testflow", "subscriptions.json");
            var seeded = File.ReadAllText(plans);
            // Both Active entries count and the Trial one does not; level 2 started before level
            // 3, so level 2 is expected.
            File.WriteAllText(plans, @"{ ""northfield"": [
                { ""planStartDate"": ""2026-03-01T00:00:00Z"", ""planLevelIndex"": 3, ""status"": ""Active"" },
                { ""planStartDate"": ""2026-01-01T00:00:00Z"", ""planLevelIndex"": 2, ""status"": ""Active"" },
                { ""planStartDate"": ""2025-01-01T00:00:00Z"", ""planLevelIndex"": 1, ""status"": ""Trial"" } ] }");
            try
            {
                var plan = Plan();
                Assert.Equal("Active", plan.Status);
                Assert.Equal(2, plan.PlanLevelIndex);
            }
            finally
            {
                // The seeded content is written back so that later tests find the plans the
                // fixture set up.
                File.WriteAllText(plans, seeded);
            }
        }

        private UserSubscriptionPlanModel Plan()
        {
            UserSubscriptionPlanModel plan = null;
            // The plan arrives through a callback; if it is never called within 30 seconds the
            // assert fails rather than returning null.
            using (var done = new ManualResetEventSlim())
            {
                host.Get<UserSubscriptionPlanInfo>().GetUserSubscriptionPlan(p => { plan = p; done.Set(); });
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "no plan");
            }
            return plan;
        }
    }
}
