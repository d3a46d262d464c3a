using System;
using System.Linq;
using System.Net.Http;
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Reports;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using TestFlowMobile.Tests.JobManager;
using Xunit;

namespace TestFlowMobile.Tests.ViewModels
{
    /// <summary>Reports from the test list: template list, generation on the reporting stand-in, link.</summary>
    [Collection("JobManager")]
    public class ReportTests : IDisposable
    {
        private readonly ViewModelsHost host;

        public ReportTests(JobManagerFixture fixture)
        {
            host = ViewModelsHost.For(fixture);
            host.SignIn();
        }

        public void Dispose() => host.Release();

        [Fact]
        public void JobSummaryReportIsGeneratedAsPdfLink()
        {
            var job = host.CreateJobFromTemplate("Feeder 30");
            var list = host.OpenJob(job);
            host.AddTests(list, "Fiber", "F01", "F02");
            ViewModelsHost.WaitUntil(() => job.SyncStatus == SyncStatus.Synced, "job uploaded");

            list.GenerateReportCommand.Execute(null);
            ViewModelsHost.WaitUntil(() => host.States.SelectedModalPage == ApplicationStates.ModalPage.BaseReportGeneration, "report page");
            var steps = host.Get<BaseReportGenerationViewModel>();
            steps.ResetModalView();
            Assert.Equal(ReportGenerationSteps.Template, steps.CurrentReportGenerationView);
            var templates = host.Get<ReportTemplateSelectionViewModel>();
            templates.GetReportTemplate();
            ViewModelsHost.WaitUntil(() => templates.IsTemplateReceived, "templates received");
            Assert.Equal("SummaryJobTemplate.xlsx", templates.SelectedTemplate.Name);
            Assert.Equal(new[] { "Job summary", "Job summary with results" }, templates.ReportTemplateList.Select(t => t.DisplayName));
            templates.NextCommand.Execute(null);
            ViewModelsHost.WaitUntil(() => steps.CurrentReportGenerationView == ReportGenerationSteps.Report, "report step");

            var report = host.Get<ReportGenerationViewModel>();
            report.GenerateReport();
            ViewModelsHost.WaitUntil(() => report.IsReportFinished, "report made", 60);
            Assert.StartsWith(host.Url + "/reporting/reports/", report.ReportLink);
            using (var http = new HttpClient())
            {
                var pdf = http.GetStringAsync(report.ReportLink).GetAwaiter().GetResult();
                Assert.StartsWith("%PDF-1.4", pdf);
                Assert.Contains("Feeder 30", pdf);
                Assert.Contains("Tests: 4", pdf);
            }
            report.PopPage();
            ViewModelsHost.WaitUntil(() => host.States.SelectedModalPage == ApplicationStates.ModalPage.None, "report page closed");
            host.CloseJob(list);
        }
    }
}
