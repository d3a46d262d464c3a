/*
 * Turns a measurement into a PDF through a chain of callbacks. GeneratePdfReport stores the name,
 * path and script, then loads the viewer; the finished page load runs the script; the script
 * callback publishes EvalutionFinished; and the hub handler prints the web view to the file. The
 * reportName, jString and pdfFilePath fields carry state between these steps, so a call made
 * before the previous chain ends replaces them. Each step catches its own exceptions and publishes
 * OnPdfReportFailed.
 */
using System;
using System.Globalization;
using System.IO;
using Android.App;
using Android.Webkit;
using Easy.MessageHub;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ralsanex.Opm.Core;
using Ralsanex.TestFlow.Plugin.Opm.Events;
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;

namespace Ralsanex.TestFlow.Plugin.Opm.Android
{
    /// <summary>
    /// Renders one report at a time: the OPM viewer page is loaded in an off-screen web view, the
    /// measurement brief is handed to it by script, and the rendered pages are printed into a PDF
    /// in the cache "PDF" folder.
    /// </summary>
    public class LocalReportService : ILocalReportService
    {
        private const int PAGE_WIDTH = 2480;
        private const int PAGE_HEIGHT = 3508;
        private const int PAGE_MARGIN = 150;
        /// <summary>
        /// Equals PAGE_WIDTH minus both margins: 2480 - 2 × 150 = 2180, so content drawn at the
        /// margin offset ends at the right margin.
        /// </summary>
        private const int CONTENT_WIDTH = 2180;
        private const int CONTENT_HEIGHT = 12000;
        private const string VIEWER_URL = "file:///android_asset/Viewers/OPM/index.html";
        private const string PDF_EXTENSION = ".pdf";
        private const string MODE_DESKTOP = "desktop";
        private readonly IMessageHub messageHub;
        private readonly IFileService fileService;
        private readonly IOpmJsonConverter opmJsonConverter;
        private readonly WebView webView;
        private string reportName;
        private string jString;
        private string pdfFilePath;

        public string ReportLink { get; set; }

        public LocalReportService(IMessageHub messageHub, IFileService fileService, IOpmJsonConverter opmJsonConverter)
        {
            this.messageHub = messageHub;
            this.fileService = fileService;
            this.opmJsonConverter = opmJsonConverter;

            // Each script evaluation publishes EvalutionFinished, which writes the PDF.
            this.messageHub.Subscribe<EvalutionFinished>(OnEvaluationFinished);
            webView = new WebView(Application.Context);
            var client = new LoadFinishedClient();
            client.LoadFinished += (sender, args) => OnLoadFinished();
            webView.SetWebViewClient(client);
            // The web view is never attached to a window, so this fixed layout is the size it
            // renders and draws at.
            webView.Layout(0, 0, CONTENT_WIDTH, CONTENT_HEIGHT);
            webView.Settings.JavaScriptEnabled = true;
        }

        public void GeneratePdfReport(MeasureCore currentMeasure)
        {
            try
            {
                reportName = currentMeasure.ReportName;
                PrepareJavaScript(opmJsonConverter.ConvertToLocalReportBriefInfo(currentMeasure));
                pdfFilePath = Path.Combine(fileService.GetCachePath(), reportName + PDF_EXTENSION);
                // Set before rendering starts, so it holds the path even if a later step fails.
                ReportLink = pdfFilePath;
                webView.LoadUrl(VIEWER_URL);
            }
            catch
            {
                // Covers failures of the synchronous part, such as a brief that JObject.Parse
                // rejects; later steps report their own failures.
                messageHub.Publish(new OnPdfReportFailed());
            }
        }

        private void PrepareJavaScript(string jsonBrief)
        {
            // PowerUnit falls back to "dBm" when there is no current application or no
            // "CurrentPowerUnit" property.
            var settings = new LocalReportSettings
            {
                Title = string.Empty,
                ExtendedTitle = reportName,
                HideTitle = false,
                Lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
                PowerUnit = Xamarin.Forms.Application.Current?.Properties.TryGetValue("CurrentPowerUnit", out var unit) == true ? unit.ToString() : "dBm",
                ReportMode = "true"
            };
            var metadata = new LocalReportMetadata { Mode = MODE_DESKTOP };

            // Each JSON text sits in a single-quoted JavaScript literal; the brief is
            // re-serialized with Formatting.None so it carries no indentation line breaks.
            jString = "const el = document.getElementById('opm'); el.data = JSON.parse('"
                + EscapeForJavaScript(JObject.Parse(jsonBrief).ToString(Formatting.None)) + "'); el.settings = JSON.parse('"
                + EscapeForJavaScript(JsonConvert.SerializeObject(settings)) + "'); el.metadata = JSON.parse('"
                + EscapeForJavaScript(JsonConvert.SerializeObject(metadata)) + "');";
        }

        /// <summary>
        /// Backslashes first, then single quotes, so the JSON can sit in a single-quoted literal.
        /// </summary>
        private static string EscapeForJavaScript(string value)
        {
            // Doubling backslashes keeps JSON escapes intact after JavaScript unescapes the
            // literal: JSON a\"b becomes a\\\"b and JSON.parse sees a\"b again. Escaping quotes
            // first would then double their added backslashes.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        private void OnLoadFinished()
        {
            try
            {
                // Runs on each finished page load; EvalCallBack turns the script's completion into
                // the printing step.
                webView.EvaluateJavascript(jString, new EvalCallBack(messageHub));
            }
            catch
            {
                messageHub.Publish(new OnPdfReportFailed());
            }
        }

        private void OnEvaluationFinished(EvalutionFinished obj)
        {
            try
            {
                // If no report was requested yet, pdfFilePath is null and this throws, which ends
                // in OnPdfReportFailed.
                Directory.CreateDirectory(Path.GetDirectoryName(pdfFilePath));
                PrintWebViewToPdf();
                messageHub.Publish(new OnPdfReportGenerated());
            }
            catch
            {
                messageHub.Publish(new OnPdfReportFailed());
            }
        }

        private void PrintWebViewToPdf()
        {
            var document = new global::Android.Graphics.Pdf.PdfDocument();
            // Trace: y takes 0, -3508 and -7016, then stops at -10524, which is not above -12000 +
            // 3508 = -8492, so three pages are printed.
            for (var y = 0; y > -CONTENT_HEIGHT + PAGE_HEIGHT; y -= PAGE_HEIGHT)
            {
                var pageInfo = new global::Android.Graphics.Pdf.PdfDocument.PageInfo.Builder(PAGE_WIDTH, PAGE_HEIGHT, 1);
                pageInfo.SetContentRect(new global::Android.Graphics.Rect(0, 0, PAGE_WIDTH, PAGE_HEIGHT));
                webView.ScrollTo(0, y);
                var page = document.StartPage(pageInfo.Create());
                // Offsets the drawing by 150 on both axes, so content starts inside the top and
                // left margins.
                page.Canvas.Translate(PAGE_MARGIN, PAGE_MARGIN);
                webView.Draw(page.Canvas);
                document.FinishPage(page);
            }

            // FileMode.Create replaces any earlier PDF with the same report name.
            using (var stream = new FileStream(pdfFilePath, FileMode.Create))
            {
                document.WriteTo(stream);
            }

            // Closed only after WriteTo, which needs the document still open.
            document.Close();
        }

        private sealed class LoadFinishedClient : WebViewClient
        {
            public event EventHandler LoadFinished;

            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
                LoadFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Derives from Java.Lang.Object because IValueCallback is a Java interface that the web
        /// view calls back.
        /// </summary>
        private sealed class EvalCallBack : Java.Lang.Object, IValueCallback
        {
            private readonly IMessageHub messageHub;

            public EvalCallBack(IMessageHub messageHub)
            {
                this.messageHub = messageHub;
            }

            public void OnReceiveValue(Java.Lang.Object value)
            {
                // The script's return value is not inspected, so printing follows whatever the
                // script produced.
                messageHub.Publish(new EvalutionFinished());
            }
        }
    }
}
