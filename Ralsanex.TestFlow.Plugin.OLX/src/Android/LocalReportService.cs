/*
 * Renders a measurement into a PDF by loading a bundled HTML viewer into an off-screen WebView and
 * drawing it page by page. The flow is event driven. GeneratePdfReport builds the JSON and script,
 * stores the target path and loads the viewer, and the WebViewCallBack load event runs the script.
 * EvalCallBack then publishes EvalutionFinished, which this class subscribes to, so FinedEval
 * creates the folder, waits two seconds and prints. Results are announced on the message hub as
 * OnPdfReportGenerated or OnPdfReportFailed. The one WebView and the fields reportName, jString
 * and pdfFilePath are shared across calls, so a second GeneratePdfReport before the first finishes
 * replaces them.
 */
using Android.App;
using Android.Content;
using Android.Webkit;
using Easy.MessageHub;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.TestFlow;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.IO;

namespace Ralsanex.TestFlow.Plugin.OLX.Android
{
    public class LocalReportService : ILocalReportService
    {
        private const int PAGE_WIDTH = 2480;
        private const int PAGE_HEIGHT = 3508;
        private const int PAGE_MARGIN = 150;
        /// <summary>
        /// CONTENT_WIDTH equals PAGE_WIDTH minus one PAGE_MARGIN on each side: 2480 - 2*150 = 2180.
        /// </summary>
        private const int CONTENT_WIDTH = 2180;
        private const int CONTENT_HEIGHT = 12000;
        private const string VIEWER_URL = "file:///android_asset/Viewers/OLX/index.html";
        private const string PDF_EXTENSION = ".pdf";
        private const string MODE_DESKTOP = "desktop";
        private readonly IOlxJsonConverter olxJsonConverter;
        private readonly IOffJobResultService offJobResultService;
        private readonly IMessageHub messageHub;
        private readonly IFileService fileService;
        private readonly IDistanceUnitService distanceUnitService;
        private string reportName;
        private global::Android.Webkit.WebView webView;
        private string jString;
        private string pdfFilePath;
        private WebViewCallBack callBack;
        public string ReportLink { get; set; }

        public LocalReportService(IMessageHub messageHub, IFileService fileService, IOlxJsonConverter olxJsonConverter, 
            IDistanceUnitService distanceUnitService, IOffJobResultService offJobResultService)
        {
            this.fileService = fileService;
            this.messageHub = messageHub;
            this.olxJsonConverter = olxJsonConverter;
            this.offJobResultService = offJobResultService;
            this.distanceUnitService = distanceUnitService;

            // This subscription closes the loop: EvalCallBack publishes EvalutionFinished after
            // the viewer script runs, and FinedEval turns that into the PDF. Any other publisher
            // of the event also triggers printing.
            this.messageHub.Subscribe<EvalutionFinished>(FinedEval);
            InitializeWebView();
        }

        private void InitializeWebView()
        {
            webView = new global::Android.Webkit.WebView(Application.Context);
            callBack = new WebViewCallBack();
            callBack.LoadFinished += (sender, args) =>
            {
                OnLoadFinished(webView);
            };
            webView.SetWebViewClient(callBack);
            // A WebView never attached to a window gets no size from a parent, so it is laid out
            // by hand at 2180 by 12000 to have an area to draw.
            webView.Layout(0, 0, CONTENT_WIDTH, CONTENT_HEIGHT);
            webView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
            // The viewer page and the injected script need JavaScript.
            webView.Settings.JavaScriptEnabled = true;
        }

        private void FinedEval(EvalutionFinished obj)
        {
            // Needs pdfFilePath, so GeneratePdfReport must have run first.
            CreateFile();
            // Waits 2000 ms after the script returns before drawing, which gives the page time to
            // render the new data.
            webView.PostDelayed(() =>
            {
                try
                {
                    PrintWebViewToPdf();
                    messageHub.Publish(new OnPdfReportGenerated());
                }
                catch
                {
                    messageHub.Publish(new OnPdfReportFailed());
                }
            }, 2000);
        }

		private void PrepareJavaScript(string jsonBrief)
		{
            JObject jsonStandText = JObject.Parse(jsonBrief);
            jString = "document.getElementById('olx').data=JSON.parse('"
                 + EscapeForJavaScript(jsonStandText.ToString(Newtonsoft.Json.Formatting.None)) + "');";

            var reportSettings = new ReportSettings
            {
                Title = "",
                ExtendedTitle = reportName,
                HideTitle = false,
                Lang = GetLanguageName(),
                MetricUnit = distanceUnitService.GetFormattedUnit(),
                PowerUnit = "dBm",
                ReportMode = "true",
            };
            var jsonSettings = JObject.Parse(JsonConvert.SerializeObject(reportSettings));

            var reportMetadata = new ReportMetadata
            {
                mode = MODE_DESKTOP
            };
            var jsonMetadata = JObject.Parse(JsonConvert.SerializeObject(reportMetadata));

            // Each JSON part is minified to one line and escaped so it fits inside a single-quoted
            // JavaScript string passed to JSON.parse. The parts are then set as the element's
            // data, settings and metadata.
            jString = "const el = document.getElementById('olx'); el.data = JSON.parse('"
                 + EscapeForJavaScript(jsonStandText.ToString(Newtonsoft.Json.Formatting.None)) + "'); el.settings = JSON.parse('"
                 + EscapeForJavaScript(jsonSettings.ToString(Newtonsoft.Json.Formatting.None)) + "'); el.metadata = JSON.parse('"
                 + EscapeForJavaScript(jsonMetadata.ToString(Newtonsoft.Json.Formatting.None)) + "');";
        }

        private static string EscapeForJavaScript(string value)
        {
            // Backslashes are doubled before quotes are escaped; the other order would double the
            // backslash just added before each quote. Example: it's becomes it\'s.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        private void GeneratePdfReportLocal(string jsonBrief)
        {
            try
            {
                PrepareJavaScript(jsonBrief);

               // The PDF is written to reportName.pdf inside the "PDF" path from the file service;
               // ReportLink exposes this path before the file exists.
               pdfFilePath = Path.Combine(fileService.GetCachePath(), reportName + PDF_EXTENSION);
               this.ReportLink = pdfFilePath;
               // Loading the viewer raises WebViewCallBack.LoadFinished, which runs jString
               // through OnLoadFinished.
               webView.LoadUrl(VIEWER_URL);
            }
            catch
            {
                messageHub.Publish(new OnPdfReportFailed());
            }
        }

        private void OnLoadFinished(global::Android.Webkit.WebView receivedWebView)
        {
            try
            {
                // The script's result is ignored; EvalCallBack only signals completion.
                webView.EvaluateJavascript(jString, new EvalCallBack(messageHub));
            }
            catch
            {
                messageHub.Publish(new OnPdfReportFailed());
            }
        }

        private void CreateFile()
        {
            var folder = new Java.IO.File(Path.GetDirectoryName(pdfFilePath));

            if (!folder.Exists())
            {
                folder.Mkdirs();
            }
        }

        private void PrintWebViewToPdf()
        {
            var document = new global::Android.Graphics.Pdf.PdfDocument();

            // Pages start at scroll offsets 0, -3508 and -7016; the next offset, -10524, passes
            // the 9000 limit, so the PDF always has three pages.
            for (var y = 0; 9000 > System.Math.Abs(y); y -= PAGE_HEIGHT)
            {
                var pageInfo = new global::Android.Graphics.Pdf.PdfDocument.PageInfo.Builder(PAGE_WIDTH, PAGE_HEIGHT, 1);

                var rect = new global::Android.Graphics.Rect(0, 0, PAGE_WIDTH, PAGE_HEIGHT);

                pageInfo.SetContentRect(rect);

                webView.ScrollTo(0, y);

                var page = document.StartPage(pageInfo.Create());
                // Shifts the drawing by 150 on both axes so the content starts inside the page
                // margin.
                page.Canvas.Translate(PAGE_MARGIN, PAGE_MARGIN); 

                webView.Draw(page.Canvas);
                document.FinishPage(page);
            }

            // FileMode.Create overwrites an earlier report with the same name.
            using (var stream = new System.IO.FileStream(pdfFilePath, System.IO.FileMode.Create))
            {
                document.WriteTo(stream);
            }

            document.Close();
        }

        public void GeneratePdfReport(MeasureCore currentMeasure)
        {
            // Session and its DeviceInformation are read without checks, so both must be set.
            var serial = offJobResultService.Session.DeviceInformation.Serial;
            var uuid = Convert.ToString(offJobResultService.Session.DeviceInformation.Uuid);

            var jsonBrief = olxJsonConverter.ConvertToBriefInfo(currentMeasure, serial, uuid);

            // Drops the first 9 characters and the last one of the converter output, then trims;
            // output shorter than 10 characters throws here.
            jsonBrief = jsonBrief.Substring(9, jsonBrief.Length - 10).Trim();
            
            string replace = string.Empty;
            // These are verbatim strings, so they strip the literal escape text " \r\n", "\n" and
            // "\r" inside the JSON, not real line breaks. " \r\n" goes first so its leading space
            // is removed too.
            jsonBrief = jsonBrief.Replace(@" \r\n", replace).Replace(@"\n", replace).Replace(@"\r", replace);
            // Used as the viewer's extended title and as the PDF file name.
            reportName = currentMeasure.OlmMeasurement.TestMetadata.Name;
            GeneratePdfReportLocal(jsonBrief);
        }

        private string GetLanguageName()
        {
            // Russian maps to "ru", zh-CN to "zh_CN", every other Chinese culture such as zh-HK to
            // "zh_TW", and everything else to "en_US".
            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpper())
            {
                case "RU":
                    return "ru";
                case "ZH":
                    if (CultureInfo.CurrentUICulture.Name == "zh-CN")
                    {
                        return "zh_CN";
                    }

                    return "zh_TW";
                default:
                    return "en_US";
            }
        }

        /// <summary>
        /// Bridges the WebView's JavaScript result back to .NET; whatever value comes back, it
        /// publishes EvalutionFinished, which starts printing in FinedEval.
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
                messageHub.Publish(new EvalutionFinished());
            }
        }
    }
}
