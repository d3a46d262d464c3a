/*
 * Drives the side menu into the settings and support pages through the shared ViewModelsHost and
 * checks what their commands change: the stored user preferences and the requests recorded by the
 * host's Platform. The class neither signs in nor releases the host, so each test returns to the
 * job list itself before it ends.
 */
using System;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNG.ViewModels.Settings;
using Ralsanex.TestFlowNG.ViewModels.Support;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using TestFlowMobile.Tests.JobManager;
using Xunit;

namespace TestFlowMobile.Tests.ViewModels
{
    /// <summary>Settings, support and the side menu's pages.</summary>
    [Collection("JobManager")]
    public class SettingsSupportTests
    {
        private readonly ViewModelsHost host;

        public SettingsSupportTests(JobManagerFixture fixture)
        {
            host = ViewModelsHost.For(fixture);
        }

        [Fact]
        public void SettingsAreStoredInThePreferences()
        {
            var menu = host.Get<SideMenuViewModel>();
            menu.DisplaySettingsPage.Execute(null);
            ViewModelsHost.WaitUntil(() => host.States.SelectedPage == ApplicationStates.Page.Settings, "settings page");
            var settings = host.Get<SettingsViewModel>();
            var preferences = host.Get<IUserPreferences>();
            // The first value is read here and written back at the end, because the preferences
            // object stays in the host's container for every later test.
            var operatorB = settings.OperatorBPreference;
            settings.OperatorBPreference = !operatorB;
            Assert.Equal(!operatorB, preferences.OperatorBUnAssignedJobs);
            settings.OperatorBPreference = operatorB;

            // The unit is set through DistanceUnitViewModel, yet the asserts expect
            // SettingsViewModel and the preferences to report the same value.
            host.Get<DistanceUnitViewModel>().SetDistanceUnit(DistanceUnitType.Metric);
            Assert.Equal("Metric", settings.DistanceUnitPreference);
            Assert.True(preferences.IsMetricSelected());
            host.Get<DistanceUnitViewModel>().SetDistanceUnit(DistanceUnitType.Imperial);
            Assert.False(preferences.IsMetricSelected());

            menu.DisplayInJobs.Execute(null);
            // A single page that is JobList is the state CreateJobFromTemplate asserts before it
            // opens the wizard.
            ViewModelsHost.WaitUntil(() => host.States.GetPageCount() == 1 && host.States.SelectedPage == ApplicationStates.Page.JobList, "back to the job list");
        }

        [Fact]
        public void SupportDialsMailsAndOpensPages()
        {
            host.Get<SideMenuViewModel>().DisplaySupportPage.Execute(null);
            ViewModelsHost.WaitUntil(() => host.States.SelectedPage == ApplicationStates.Page.Support, "support page");
            var support = host.Get<SupportViewModel>();
            support.DisplayTechnicalSupportPage.Execute(null);
            ViewModelsHost.WaitUntil(() => host.States.SelectedPage == ApplicationStates.Page.TechSupport, "tech support page");

            var tech = host.Get<TechnicalSupportViewModel>();
            tech.MakeATollPhoneCall.Execute(null);
            tech.MakeAWriteEmail.Execute(null);
            tech.DisplayTechSupportWebPage.Execute(null);
            support.DisplayUserManaulWebPage.Execute(null);
            // Platform records each request as a prefixed string, "dial ", "mail " or "open "
            // followed by the number, address or page. The queue is never cleared, so the checks
            // look for entries with Contains.
            var requests = host.Device.Requests.ToList();
            Assert.Contains("dial " + tech.AmericasPhoneTollFree, requests);
            Assert.Contains("mail " + tech.AmericaEmail, requests);
            Assert.Contains("open http://www.techsupport.example/en/contact/technical-support", requests);
            Assert.Contains(requests, r => r.StartsWith("open https://documents.vendor.example/Products/UserGuides/"));
            host.Get<SideMenuViewModel>().DisplayInJobs.Execute(null);
        }
    }
}
