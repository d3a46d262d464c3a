// Stand-in for the measurement and reporting servers (TM) that 019's ReportService calls: report
// templates (from data/tm/templates.json), results stored as posted (data/tm/results/<id>.json),
// and reports made from the posted results as a plain one-page PDF (data/tm/reports/<id>/): a job
// summary's figures, or an OLX or OPM result's identification, verdict (an OLX one judged by the
// OLX library against the thresholds it carries), measured values and the details typed for the
// report; with their file list and a link to the file that this server serves. Requests carry
// "authorization: Bearer <access token of the sign-in service>".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using Ralsanex.Kernos;
using Ralsanex.Olm;
using Ralsanex.Olm.Json;

namespace Servers
{
    public static class MeasurementReportingRoutes
    {
        private static readonly object Sync = new object();

        public static void Map(WebApplication app, string dataFolder)
        {
            var root = Path.Combine(dataFolder, "tm");
            var resultsFolder = Path.Combine(root, "results");
            var reportsFolder = Path.Combine(root, "reports");
            Directory.CreateDirectory(resultsFolder);
            Directory.CreateDirectory(reportsFolder);
            var sessionsFile = Path.Combine(dataFolder, "signin", "sessions.json");

            // Templates whose measurement types meet the ones the filter names
            // ("measurementType eq 'JOB' or measurementType eq 'OLTS'"), or whose name it names
            // ("name eq 'SingleOlxTemplate.xlsx'", the OLX plug-in's report).
            app.MapGet("/reporting/templates", (HttpContext context) =>
            {
                if (!Authorized(context, sessionsFile))
                    return StubJson.Reply(context, 401, new JObject { ["error"] = "unauthorized" });
                var wanted = Regex.Matches((string)context.Request.Query["$filter"] ?? string.Empty, @"measurementType eq '([^']*)'")
                    .Select(m => m.Groups[1].Value).ToList();
                var file = Path.Combine(root, "templates.json");
                var all = File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
                var names = Regex.Matches((string)context.Request.Query["$filter"] ?? string.Empty, @"name eq '([^']*)'")
                    .Select(m => m.Groups[1].Value).ToList();
                var templates = new JArray(all.OfType<JObject>()
                    .Where(t => wanted.Count == 0 || ((JArray)t["measurementType"]).Any(type => wanted.Contains((string)type)))
                    .Where(t => names.Count == 0 || names.Contains((string)t["name"])));
                return StubJson.Reply(context, 200, new JObject { ["top"] = templates.Count, ["skip"] = 0, ["count"] = templates.Count, ["templates"] = templates });
            });

            // Stores a result as posted; it is processed at once.
            app.MapPost("/api/results", async (HttpContext context) =>
            {
                if (!Authorized(context, sessionsFile))
                    return StubJson.Reply(context, 401, new JObject { ["error"] = "unauthorized" });
                var body = await StubJson.ReadBody(context);
                var id = Guid.NewGuid().ToString();
                var stored = new JObject
                {
                    ["resultid"] = id,
                    ["name"] = body["name"],
                    ["status"] = "Processed",
                    ["importeddate"] = DateTime.UtcNow,
                    ["metadata"] = body["metadata"] ?? new JObject(),
                    ["brief"] = body["brief"],
                    ["measurement"] = body["measurement"]
                };
                if (stored["metadata"]["resultid"] == null)
                    stored["metadata"]["resultid"] = id;
                lock (Sync)
                    File.WriteAllText(Path.Combine(resultsFolder, id + ".json"), stored.ToString());
                return StubJson.Reply(context, 200, new JObject { ["id"] = id, ["type"] = (string)body["brief"]?["Measurement"]?["__type"] ?? "JOB" });
            });

            // Processed results whose metadata/resultid is one of "(metadata/resultid eq 'x') or ...".
            app.MapGet("/api/results", (HttpContext context) =>
            {
                if (!Authorized(context, sessionsFile))
                    return StubJson.Reply(context, 401, new JObject { ["error"] = "unauthorized" });
                var ids = Regex.Matches((string)context.Request.Query["$filter"] ?? string.Empty, @"metadata/resultid eq '([^']*)'")
                    .Select(m => m.Groups[1].Value).ToList();
                var results = new JArray(ReadResults(resultsFolder)
                    .Where(r => (string)r["status"] == "Processed" && ids.Contains((string)r["metadata"]?["resultid"]))
                    .Select(r => new JObject { ["resultid"] = r["resultid"], ["metadata"] = r["metadata"], ["status"] = r["status"] }));
                return StubJson.Reply(context, 200, new JObject { ["top"] = results.Count, ["count"] = results.Count, ["skip"] = 0, ["results"] = results });
            });

            // Makes the report from the posted results: one PDF file named after the report.
            app.MapPost("/reporting/reports", async (HttpContext context) =>
            {
                if (!Authorized(context, sessionsFile))
                    return StubJson.Reply(context, 401, new JObject { ["error"] = "unauthorized" });
                var body = await StubJson.ReadBody(context);
                var reportId = Guid.NewGuid().ToString();
                var fileId = Guid.NewGuid().ToString();
                var name = string.IsNullOrWhiteSpace((string)body["name"]) ? reportId : (string)body["name"];
                var resultIds = body["results"] is JArray posted ? posted.Select(r => (string)r).ToList() : new List<string>();
                var results = ReadResults(resultsFolder).Where(r => resultIds.Contains((string)r["resultid"])).ToList();
                var status = results.Count == resultIds.Count && results.Count > 0 ? "Completed" : "Failed";
                var folder = Path.Combine(reportsFolder, reportId);
                Directory.CreateDirectory(folder);
                var report = new JObject
                {
                    ["reportId"] = reportId,
                    ["name"] = name,
                    ["status"] = status,
                    ["created"] = DateTime.UtcNow,
                    ["outputFormat"] = body["outputFormat"],
                    ["results"] = body["results"],
                    ["parameters"] = body["parameters"],
                    ["metadata"] = body["metadata"],
                    ["files"] = new JArray()
                };
                if (status == "Completed")
                {
                    var fileName = Path.ChangeExtension(name, ".pdf");
                    File.WriteAllBytes(Path.Combine(folder, fileId + ".pdf"), Pdf.OnePage(ReportLines(name, body, results)));
                    ((JArray)report["files"]).Add(new JObject { ["accountId"] = string.Empty, ["name"] = fileName, ["parentId"] = reportId, ["parentType"] = "report", ["fileId"] = fileId, ["status"] = "Completed" });
                }
                lock (Sync)
                    File.WriteAllText(Path.Combine(folder, "report.json"), report.ToString());
                return StubJson.Reply(context, 200, new JObject { ["reportId"] = reportId, ["status"] = "Processing" });
            });

            app.MapGet("/reporting/reports/{reportId}", (HttpContext context, string reportId) =>
            {
                if (!Authorized(context, sessionsFile))
                    return StubJson.Reply(context, 401, new JObject { ["error"] = "unauthorized" });
                var report = ReadReport(reportsFolder, reportId);
                if (report == null)
                    return StubJson.Reply(context, 404, new JObject { ["error"] = "no report" });
                return StubJson.Reply(context, 200, new JObject { ["reportId"] = reportId, ["name"] = report["name"], ["status"] = report["status"], ["created"] = report["created"] });
            });

            app.MapGet("/reporting/reports/{reportId}/files", (HttpContext context, string reportId) =>
            {
                if (!Authorized(context, sessionsFile))
                    return StubJson.Reply(context, 401, new JObject { ["error"] = "unauthorized" });
                var report = ReadReport(reportsFolder, reportId);
                if (report == null)
                    return StubJson.Reply(context, 404, new JObject { ["error"] = "no report" });
                return StubJson.Reply(context, 200, report["files"]);
            });

            // A link to the file, served below; the name only names the download.
            app.MapGet("/reporting/reports/{reportId}/files/{fileId}/link", (HttpContext context, string reportId, string fileId) =>
            {
                if (!Authorized(context, sessionsFile))
                    return StubJson.Reply(context, 401, new JObject { ["error"] = "unauthorized" });
                if (!File.Exists(Path.Combine(reportsFolder, reportId, fileId + ".pdf")))
                    return StubJson.Reply(context, 404, new JObject { ["error"] = "no file" });
                var name = (string)context.Request.Query["name"] ?? fileId;
                var link = $"{context.Request.Scheme}://{context.Request.Host}/reporting/reports/{reportId}/files/{fileId}/content?name={Uri.EscapeDataString(name)}";
                return StubJson.Reply(context, 200, new JObject { ["reportId"] = reportId, ["link"] = link, ["exp"] = DateTime.UtcNow.AddHours(1), ["fileId"] = fileId });
            });

            app.MapGet("/reporting/reports/{reportId}/files/{fileId}/content", (HttpContext context, string reportId, string fileId) =>
            {
                var path = Path.Combine(reportsFolder, reportId, fileId + ".pdf");
                if (!File.Exists(path))
                    return Results.NotFound();
                var name = (string)context.Request.Query["name"] ?? fileId;
                return Results.File(File.ReadAllBytes(path), "application/pdf", Path.ChangeExtension(name, ".pdf"));
            });
        }

        private static bool Authorized(HttpContext context, string sessionsFile)
        {
            var header = (string)context.Request.Headers["authorization"] ?? string.Empty;
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || !File.Exists(sessionsFile))
                return false;
            var token = header.Substring("Bearer ".Length).Trim();
            JObject sessions;
            lock (Sync)
                sessions = JObject.Parse(File.ReadAllText(sessionsFile));
            return token.Length > 0 && sessions.Properties().Any(p => (string)p.Value["accessToken"] == token);
        }

        private static List<JObject> ReadResults(string folder)
        {
            lock (Sync)
                return Directory.GetFiles(folder, "*.json").Select(f => JObject.Parse(File.ReadAllText(f))).ToList();
        }

        private static JObject ReadReport(string folder, string reportId)
        {
            var file = Path.Combine(folder, reportId, "report.json");
            lock (Sync)
                return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
        }

        /// <summary>The text of the report: its name and parameters, then each result's lines.</summary>
        private static List<string> ReportLines(string name, JObject body, List<JObject> results)
        {
            var lines = new List<string> { "Report: " + name };
            var parameters = body["parameters"] as JObject;
            if (parameters != null)
                lines.Add($"Template: {parameters["templateId"]}  Distance unit: {parameters["distanceUnit"]}  Locale: {parameters["locale"]}");
            lines.Add($"Job: {body["metadata"]?["jobId"]}");
            foreach (var result in results)
            {
                lines.Add(string.Empty);
                lines.Add($"Result {result["name"]} ({result["resultid"]})");
                var posted = result["measurement"] as JObject;
                if (posted?["LinkResults"] is JArray)
                    lines.AddRange(OlxLines(posted, result));
                else if (posted?["Measurements"] is JArray)
                    lines.AddRange(OpmLines(posted, result));
                else if (result["brief"]?["Measurement"] is JObject measurement)
                    lines.AddRange(JobLines(measurement));
            }
            return lines;
        }

        /// <summary>A job summary (019's report of a job): its status, properties, test counts, comment and tests.</summary>
        private static IEnumerable<string> JobLines(JObject measurement)
        {
            yield return $"Status: {measurement["status"]}  Creator: {measurement["creator"]}";
            var properties = measurement["Properties"] as JObject;
            if (properties != null)
                yield return $"Company: {properties["company"]}  Customer: {properties["customer"]}  Operator A: {properties["operatorA"]}  Operator B: {properties["operatorB"]}";
            var stats = measurement["testsStats"];
            if (stats != null)
                yield return $"Tests: {stats["count"]}  passed: {stats["completed"]?["passed"]?["count"]}  failed: {stats["completed"]?["failed"]?["count"]}  remaining: {stats["remaining"]?["count"]}";
            var comment = measurement["comments"]?["userComment"];
            if (comment != null && comment.Type != JTokenType.Null)
                yield return $"Comment: {comment}";
            foreach (var test in Items(measurement["testDetails"]))
                yield return $"  {test["identifier"]}  {test["testType"]} {test["subType"]}  {test["verdict"]}  {test["executedBy"]}";
        }

        /// <summary>An OLX link measurement (OLM): when and by what, its verdict, length, each wavelength's loss and ORL, the details typed for the report.</summary>
        private static IEnumerable<string> OlxLines(JObject measurement, JObject result)
        {
            yield return $"OLX {string.Join(", ", (measurement["MeasurementTypes"] as JArray ?? new JArray()).Select(type => (string)type))}  {Date(measurement["DateTime"])}  Device: {Field(result, "metadata", "deviceName")}";
            yield return "Verdict: " + OlxVerdict(measurement);
            yield return FormattableString.Invariant($"Length: {Number(measurement["LinkLength"]):0.0} m");
            foreach (var link in Items(measurement["LinkResults"]))
                yield return FormattableString.Invariant($"{Number(link["Wavelength"]):0} nm  Loss: {Number(link["Loss"]):0.00} dB  ORL: {Number(link["Orl"]):0.00} dB");
            yield return $"Job ID: {Field(measurement, "JobInformation", "Id")}  Customer: {Field(measurement, "JobInformation", "CustomerName")}  Operator: {measurement["OperatorA"]}";
            yield return string.Join("  ", Items(measurement["CustomIDList"]).Select(id => $"{id["Name"]}: {id["Value"]}"));
            yield return $"Comment: {measurement["Comment"]}";
        }

        /// <summary>A PX1 result (OPM): when and by what, its verdict, each wavelength's readings with their status, the details typed for the report.</summary>
        private static IEnumerable<string> OpmLines(JObject measurement, JObject result)
        {
            var wavelengths = Items(measurement["Measurements"]).ToList();
            yield return $"OPM {wavelengths.FirstOrDefault()?["Type"]}  {Date(measurement["DateTime"])}  Device: {Field(result, "metadata", "deviceName")}";
            yield return $"Verdict: {measurement["Status"]}";
            foreach (var wavelength in wavelengths)
                foreach (var reading in Items(wavelength["Readings"]))
                    yield return $"{wavelength["Name"]}{(reading["Kind"] == null ? string.Empty : " " + reading["Kind"])}  {Field(reading, "Formatted", "Log") ?? reading["Value"] + " " + reading["Unit"]}  {reading["Status"]}";
            yield return $"Job ID: {Field(measurement, "TestMetadata", "JobInformation", "Id")}  Customer: {Field(measurement, "TestMetadata", "JobInformation", "Customer")}  Operator: {Field(measurement, "TestMetadata", "Operator")}  Operator B: {Field(measurement, "TestMetadata", "OperatorB")}";
            yield return string.Join("  ", Items(Field(measurement, "TestMetadata", "CustomFields")).Select(field => $"{field["Name"]}: {field["Value"]}"));
            yield return $"Comment: {Field(measurement, "TestMetadata", "JobInformation", "Comment")}";
        }

        /// <summary>
        /// The verdict of an OLX measurement judged by the OLX library's ThresholdsValidator against the thresholds it
        /// carries: the link length, each wavelength's link loss and ORL, and each visible element (with its visible sub
        /// elements). Fail when a value fails, Pass when any was judged, else None.
        /// </summary>
        private static string OlxVerdict(JObject measurement)
        {
            var olm = (OlmMeasurement)new JsonStorage().Load(measurement.ToString(), typeof(OlmMeasurement), null);
            var validator = ThresholdsValidator.Create(olm);
            var states = new List<MeasureState> { ThresholdsValidator.ValidateLinkLength(olm) };
            foreach (var link in olm.LinkResults)
            {
                var wavelength = validator.GetValidator(link.Wavelength);
                states.Add(wavelength.ValidateLinkLoss(link.Loss));
                states.Add(wavelength.ValidateLinkOrl(link.Orl));
            }
            states.AddRange(olm.LinkElements.Where(element => !element.Hidden).Select(validator.ValidateLinkElement));
            return states.Any(state => (state & MeasureState.Fail) == MeasureState.Fail) ? "Fail" : states.Any(state => state != MeasureState.None) ? "Pass" : "None";
        }

        private static IEnumerable<JObject> Items(JToken token)
        {
            return (token as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();
        }

        /// <summary>The value at the path of names through nested objects; null where one is missing or not an object.</summary>
        private static JToken Field(JToken token, params string[] path)
        {
            foreach (var name in path)
                token = (token as JObject)?[name];
            return token;
        }

        private static double Number(JToken token)
        {
            return token == null || token.Type == JTokenType.Null ? double.NaN : (double)token;
        }

        private static string Date(JToken token)
        {
            return token?.Type == JTokenType.Date ? ((DateTime)token).ToUniversalTime().ToString("yyyy-MM-dd HH:mm 'UTC'", CultureInfo.InvariantCulture) : (string)token;
        }

        /// <summary>A plain one-page PDF (Helvetica, A4) holding the given lines as text.</summary>
        private static class Pdf
        {
            public static byte[] OnePage(IEnumerable<string> lines)
            {
                var content = new StringBuilder("BT /F1 10 Tf 40 800 Td 14 TL\n");
                foreach (var line in lines.Take(55))
                    content.Append('(').Append(Escape(line)).Append(") Tj T*\n");
                content.Append("ET\n");
                var objects = new[]
                {
                    "<< /Type /Catalog /Pages 2 0 R >>",
                    "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                    "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                    "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                    $"<< /Length {content.Length} >>\nstream\n{content}endstream"
                };
                var pdf = new StringBuilder("%PDF-1.4\n");
                var offsets = new List<int>();
                for (var i = 0; i < objects.Length; i++)
                {
                    offsets.Add(pdf.Length);
                    pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
                }
                var xref = pdf.Length;
                pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
                foreach (var offset in offsets)
                    pdf.Append($"{offset:D10} 00000 n \n");
                pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
                return Encoding.ASCII.GetBytes(pdf.ToString());
            }

            private static string Escape(string text)
            {
                var ascii = new string((text ?? string.Empty).Select(c => c < 32 || c > 126 ? '?' : c).ToArray());
                return ascii.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            }
        }
    }
}
