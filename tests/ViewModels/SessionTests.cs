using System;
using System.Linq;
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
        private readonly ViewModelsHost host;

        public SessionTests(JobManagerFixture fixture)
        {
            host = ViewModelsHost.For(fixture);
        }

        public void Dispose() => host.Release();

        [Fact]
        public void UserSignsInThenOut()
        {
            host.SignIn();
            Assert.Equal(ViewModelsHost.User, host.Get<LoginRegistry>().UserId);
            Assert.Equal("Northfield Networks", host.Get<SideMenuViewModel>().UserAccount);

            host.Get<SideMenuViewModel>().SignOutClicked.Execute(null);
            ViewModelsHost.WaitUntil(() => host.Get<LoginModel>().IsLoggedIn == false, "signed out");
            Assert.Equal(ApplicationStates.Page.JobList, host.States.SelectedPage);
        }

        [Fact]
        public void HiddenServerConfigurationOpensAfterTenTaps()
        {
            var login = host.Get<LoginPageViewModel>();
            for (var tap = 0; tap < 9; tap++)
                login.ServerConfiguration.Execute(null);
            Assert.Equal(ApplicationStates.PopupPage.None, host.States.CurrentPopupPage);
            login.ServerConfiguration.Execute(null);
            Assert.Equal(ApplicationStates.PopupPage.ServerConfig, host.States.CurrentPopupPage);
            var servers = host.Get<ServerConfigViewModel>();
            Assert.Equal("Tests", servers.Configuration);
            servers.Close();
            Assert.Equal(ApplicationStates.PopupPage.None, host.States.CurrentPopupPage);
            Assert.EndsWith("/iam/forgot-password", host.Get<ForgotPasswordViewModel>().SourceUrl);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            host.SignOut();
            var login = host.Get<LoginPageViewModel>();
            login.UserEmail = ViewModelsHost.User;
            login.Password = "wrong";
            login.OnLoginClicked.Execute(null);
            ViewModelsHost.WaitUntil(() => host.Dialogs.Shown.Contains(DialogMessage.LoginFailed), "login refused");
            Assert.False(host.Get<LoginModel>().GetLoggedIn(false));
        }
    }
}
