/*
 * Makes job reports from an opened job's test list through the report view models and checks the
 * PDF fetched over HTTP. MakeReport walks the steps in order: open the report page, reset it to
 * the template step, load the templates, go to the report step, generate, download the PDF and
 * close the page. One test reports a job made in the test. The other edits a seeded job file in
 * the fixture's data folder so that the host's user is its operator B and the job appears in the
 * user's list. The tests then search the PDF text for the job name, the creator and the test
 * count.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Reports;
using Ralsanex.TestFlowNG.ViewModels.Tests;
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
        /// <summary>
        /// Kept for DataFolder, where the seeded server jobs lie.
        /// </summary>
        private readonly JobManagerFixture fixture;

        public ReportTests(JobManagerFixture fixture)
        {
            this.fixture = fixture;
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

            // Tests: 4 is two identifiers, F01 and F02, times the template's two test kinds.
            var pdf = MakeReport(list);
            Assert.Contains("Feeder 30", pdf);
            Assert.Contains("Tests: 4", pdf);
            host.CloseJob(list);
        }

        [Fact]
        public void SeededJobWithAnOlxCategoryIsReportedWithItsAuthor()
        {
            // The seeded job of tech1 is given to the host's user as operator B, as a planner does on the server.
            var file = Path.Combine(fixture.DataFolder, "servers", "testflow", "northfield", "jobs", "7a2d3b5f-1c8e-4d4a-8f66-3e9f4b82d001", "job.json");
            var seeded = JObject.Parse(File.ReadAllText(file));
            // The summary and the job's "Operator B" general property are both changed, so the two
            // stay in agreement.
            seeded["summary"]["operatorB"] = ViewModelsHost.User;
            seeded["job"]["generalProperties"].Single(p => (string)p["displayName"] == "Operator B")["value"] = ViewModelsHost.User;
            File.WriteAllText(file, seeded.ToString());
            JobViewModel job = null;
            // The job is only found once the host's job list picks up the edited file.
            ViewModelsHost.WaitUntil(() => (job = host.Jobs().Jobs.FirstOrDefault(j => j.JobName == "Cabinet 12 acceptance")) != null, "seeded job listed");
            var list = host.OpenJob(job);

            var pdf = MakeReport(list);
            Assert.Contains("Creator: Ada Splicer", pdf);
            // The seeded job carries three tests.
            Assert.Contains("Tests: 3", pdf);
            host.CloseJob(list);
        }

        /// <summary>Generate report on the test list: the job summary template, then the report; returns the PDF's text.</summary>
        private string MakeReport(TestListViewModel list)
        {
            list.GenerateReportCommand.Execute(null);
            ViewModelsHost.WaitUntil(() => host.States.SelectedModalPage == ApplicationStates.ModalPage.BaseReportGeneration, "report page");
            var steps = host.Get<BaseReportGenerationViewModel>();
            // Resetting puts the page on the template step, whatever step an earlier report left
            // it on.
            steps.ResetModalView();
            Assert.Equal(ReportGenerationSteps.Template, steps.CurrentReportGenerationView);
            var templates = host.Get<ReportTemplateSelectionViewModel>();
            templates.GetReportTemplate();
            ViewModelsHost.WaitUntil(() => templates.IsTemplateReceived, "templates received");
            // The job summary template is preselected from the two templates received.
            Assert.Equal("SummaryJobTemplate.xlsx", templates.SelectedTemplate.Name);
            Assert.Equal(new[] { "Job summary", "Job summary with results" }, templates.ReportTemplateList.Select(t => t.DisplayName));
            templates.NextCommand.Execute(null);
            ViewModelsHost.WaitUntil(() => steps.CurrentReportGenerationView == ReportGenerationSteps.Report, "report step");

            var report = host.Get<ReportGenerationViewModel>();
            report.GenerateReport();
            // A longer wait limit is passed as the last argument for report generation.
            ViewModelsHost.WaitUntil(() => report.IsReportFinished, "report made", 60);
            // The link must point under the host's reporting path before it is downloaded.
            Assert.StartsWith(host.Url + "/reporting/reports/", report.ReportLink);
            string pdf;
            using (var http = new HttpClient())
                pdf = http.GetStringAsync(report.ReportLink).GetAwaiter().GetResult();
            Assert.StartsWith("%PDF-1.4", pdf);
            // Closing the report page leaves no modal page open for the next call.
            report.PopPage();
            ViewModelsHost.WaitUntil(() => host.States.SelectedModalPage == ApplicationStates.ModalPage.None, "report page closed");
            return pdf;
        }
    }
}
