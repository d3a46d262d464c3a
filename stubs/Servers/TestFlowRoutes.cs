// Stand-in for the TestFlow server (TFS) that the job manager client and 019's TFSApiService call:
// job summary list, job upload/download/delete with job and test offsets, job files (attachments,
// configuration and result files), test geolocation and test details, subscription plans.
// Uploaded test result files are handed to the measurement stand-in (data/tm/results/) as processed results.
// Every job is stored per account under data/testflow/<account>/jobs/<jobId>/ (job.json + files/),
// and every answer is read back from there. Requests carry the session token of the sign-in
// service in the TFS_AUTH_TOKEN header.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public static class TestFlowRoutes
    {
        private static readonly object Sync = new object();

        public static void Map(WebApplication app, string dataFolder)
        {
            var signIn = new SignInStore(dataFolder);
            var root = Path.Combine(dataFolder, "testflow");
            Directory.CreateDirectory(root);

            // Answers when the server is up; the client's online state rests on it.
            app.MapGet("/jobmanager/v1/status", (HttpContext context) => Ok(context, new JObject { ["status"] = "running" }));

            // Job summaries of the caller's account, by category ("All", "Template", "Personalized").
            app.MapGet("/jobmanager/v1/jobs", (HttpContext context) =>
            {
                var session = signIn.FindSession(context.Request.Headers["TFS_AUTH_TOKEN"]);
                if (session == null)
                    return Status(context, 401, "INVALID_USER");
                var category = (string)context.Request.Query["category"] ?? "All";
                var userId = (string)context.Request.Query["userId"] ?? (string)session["userId"];
                var showA = (string)context.Request.Query["showUnassignedOperatorA"] == "true";
                var showB = (string)context.Request.Query["showUnassignedOperatorB"] == "true";
                var list = new JArray();
                foreach (var summary in ReadJobs(root, session).Select(j => (JObject)j["summary"]))
                {
                    var jobCategory = (string)summary["category"];
                    var operatorA = (string)summary["operatorA"];
                    var operatorB = (string)summary["operatorB"];
                    var keep = category == "All"
                               || category == jobCategory
                               || category == "Personalized" && jobCategory == "Active"
                                  && (string.Equals(userId, operatorA, StringComparison.OrdinalIgnoreCase)
                                      || string.Equals(userId, operatorB, StringComparison.OrdinalIgnoreCase)
                                      || showA && string.IsNullOrEmpty(operatorA)
                                      || showB && string.IsNullOrEmpty(operatorB));
                    if (keep)
                        list.Add(summary);
                }
                return Ok(context, new JObject { ["list"] = list });
            });

            app.MapGet("/jobmanager/v1/jobs/{jobId}", (HttpContext context, string jobId) =>
            {
                var session = signIn.FindSession(context.Request.Headers["TFS_AUTH_TOKEN"]);
                if (session == null)
                    return Status(context, 401, "INVALID_USER");
                var stored = ReadJob(root, session, jobId);
                if (stored == null)
                    return Status(context, 404, "NO_JOB_FOUND");
                return Ok(context, stored);
            });

            // Stores the job the device sends; the job offset grows when the job part changed and the
            // test offset when its tests, test categories or identifiers changed.
            app.MapPut("/jobmanager/v1/jobs/{jobId}", async (HttpContext context, string jobId) =>
            {
                var session = signIn.FindSession(context.Request.Headers["TFS_AUTH_TOKEN"]);
                if (session == null)
                    return Status(context, 401, "INVALID_USER");
                var body = await StubJson.ReadBody(context);
                var job = body["job"] as JObject;
                var sent = body["summary"] as JObject;
                if (job == null || sent == null)
                    return Status(context, 400, "UNSUPPORTED_DATA_FORMAT");
                lock (Sync)
                {
                    var stored = ReadJob(root, session, jobId);
                    long jobOffset = 1, testOffset = 1;
                    if (stored != null)
                    {
                        var oldJob = (JObject)stored["job"];
                        var oldSummary = (JObject)stored["summary"];
                        jobOffset = (long)oldSummary["jobOffset"];
                        testOffset = (long)oldSummary["testOffset"];
                        if (!JToken.DeepEquals(WithoutTests(oldJob), WithoutTests(job)))
                            jobOffset++;
                        if (!JToken.DeepEquals(TestsOf(oldJob), TestsOf(job)))
                            testOffset++;
                    }
                    // A job made by a consumer app joins the active jobs of the account.
                    var category = (string)sent["category"];
                    if (category == "ZalronexConsumer")
                        category = "Active";
                    var summary = new JObject
                    {
                        ["jobId"] = jobId,
                        ["category"] = category,
                        ["job"] = sent["job"],
                        ["operatorA"] = sent["operatorA"],
                        ["operatorB"] = sent["operatorB"],
                        ["jobOffset"] = jobOffset,
                        ["testOffset"] = testOffset,
                        ["updatedBy"] = session["userId"],
                        ["updated"] = DateTime.UtcNow
                    };
                    var folder = JobFolder(root, session, jobId);
                    Directory.CreateDirectory(folder);
                    File.WriteAllText(Path.Combine(folder, "job.json"), new JObject { ["summary"] = summary, ["job"] = job }.ToString());
                    ImportResults(dataFolder, folder, job);
                    return Ok(context, new JObject { ["jobId"] = jobId, ["jobOffset"] = jobOffset, ["testOffset"] = testOffset });
                }
            });

            app.MapDelete("/jobmanager/v1/jobs/{jobId}", (HttpContext context, string jobId) =>
            {
                var session = signIn.FindSession(context.Request.Headers["TFS_AUTH_TOKEN"]);
                if (session == null)
                    return Status(context, 401, "INVALID_USER");
                lock (Sync)
                {
                    var folder = JobFolder(root, session, jobId);
                    if (!Directory.Exists(folder))
                        return Status(context, 404, "NO_JOB_FOUND");
                    Directory.Delete(folder, true);
                }
                return Ok(context, new JObject { ["jobId"] = jobId });
            });

            app.MapPut("/jobmanager/v1/jobs/{jobId}/files/{fileId}", async (HttpContext context, string jobId, string fileId) =>
            {
                var session = signIn.FindSession(context.Request.Headers["TFS_AUTH_TOKEN"]);
                if (session == null)
                    return Status(context, 401, "INVALID_USER");
                var folder = Path.Combine(JobFolder(root, session, jobId), "files");
                Directory.CreateDirectory(folder);
                using (var file = File.Create(Path.Combine(folder, SafeName(fileId))))
                    await context.Request.Body.CopyToAsync(file);
                return Ok(context, new JObject { ["fileId"] = fileId, ["size"] = new FileInfo(Path.Combine(folder, SafeName(fileId))).Length });
            });

            app.MapGet("/jobmanager/v1/jobs/{jobId}/files/{fileId}", (HttpContext context, string jobId, string fileId) =>
            {
                var session = signIn.FindSession(context.Request.Headers["TFS_AUTH_TOKEN"]);
                if (session == null)
                    return Status(context, 401, "INVALID_USER");
                var path = Path.Combine(JobFolder(root, session, jobId), "files", SafeName(fileId));
                if (!File.Exists(path))
                    return Status(context, 404, "NO_FILE_FOUND");
                return Results.Bytes(File.ReadAllBytes(path), "application/octet-stream");
            });

            app.MapDelete("/jobmanager/v1/jobs/{jobId}/files/{fileId}", (HttpContext context, string jobId, string fileId) =>
            {
                var session = signIn.FindSession(context.Request.Headers["TFS_AUTH_TOKEN"]);
                if (session == null)
                    return Status(context, 401, "INVALID_USER");
                var path = Path.Combine(JobFolder(root, session, jobId), "files", SafeName(fileId));
                if (!File.Exists(path))
                    return Status(context, 404, "NO_FILE_FOUND");
                File.Delete(path);
                return Ok(context, new JObject { ["fileId"] = fileId });
            });

            app.MapGet("/jobmanager/v1/jobs/{jobId}/test/{testId}/geolocation", (HttpContext context, string jobId, string testId) =>
            {
                var session = signIn.FindSession(context.Request.Headers["TFS_AUTH_TOKEN"]);
                if (session == null)
                    return Status(context, 401, "INVALID_USER");
                var test = Array(ReadJob(root, session, jobId)?["job"]?["tests"])
                    .FirstOrDefault(t => string.Equals((string)t["objectUniqueIdentifier"], testId, StringComparison.OrdinalIgnoreCase));
                if (test == null)
                    return Status(context, 404, "NO_JOB_FOUND");
                var location = test["geolocation"] as JObject;
                var geolocation = location == null || string.IsNullOrEmpty((string)location["lat"])
                    ? null
                    : new JObject { ["lat"] = location["lat"], ["long"] = location["long"] };
                return Ok(context, new JObject { ["geolocation"] = geolocation });
            });

            app.MapGet("/jobmanager/v1/jobs/{jobId}/tests/details", (HttpContext context, string jobId) =>
            {
                var session = signIn.FindSession(context.Request.Headers["TFS_AUTH_TOKEN"]);
                if (session == null)
                    return Status(context, 401, "INVALID_USER");
                var job = ReadJob(root, session, jobId)?["job"];
                if (job == null)
                    return Status(context, 404, "NO_JOB_FOUND");
                int.TryParse(context.Request.Query["limit"], out var limit);
                var categories = Array(job["testCategories"]).ToDictionary(c => (string)c["objectUniqueIdentifier"]);
                var identifiers = Array(job["testIdentifiers"]).ToDictionary(i => (string)i["objectUniqueIdentifier"]);
                var list = new JArray();
                foreach (var test in Array(job["tests"]).Take(limit > 0 ? limit : int.MaxValue))
                {
                    categories.TryGetValue((string)test["testCategory"] ?? string.Empty, out var category);
                    identifiers.TryGetValue((string)test["testIdentifier"] ?? string.Empty, out var identifier);
                    var location = test["geolocation"] as JObject;
                    list.Add(new JObject
                    {
                        ["testType"] = category?["type"],
                        ["subType"] = category?["subType"],
                        ["identifier"] = identifier?["aggregatedIdentifier"],
                        ["verdict"] = test["verdict"],
                        ["executedBy"] = test["executedBy"],
                        ["executedOn"] = test["acquisitionTime"],
                        ["geoLocation"] = location == null || string.IsNullOrEmpty((string)location["lat"]) ? null : $"{location["lat"]},{location["long"]}"
                    });
                }
                return Ok(context, new JObject { ["list"] = list });
            });

            app.MapGet("/accountmanager/v1/account/plan/subscriptions", (HttpContext context) =>
            {
                var session = signIn.FindSession(context.Request.Headers["TFS_AUTH_TOKEN"]);
                if (session == null)
                    return Status(context, 401, "INVALID_USER");
                var file = Path.Combine(root, "subscriptions.json");
                var plans = File.Exists(file) ? JObject.Parse(File.ReadAllText(file))[(string)session["accountName"]] : null;
                return Ok(context, new JObject { ["list"] = plans ?? new JArray() });
            });
        }

        // The TestFlow server hands every uploaded test result file to the measurement server (TM) as a processed
        // result whose metadata/resultid is the file id, which is how the job report and the plug-ins' in-job
        // reports find a test's measurement.
        private static void ImportResults(string dataFolder, string jobFolder, JObject job)
        {
            var resultsFolder = Directory.CreateDirectory(Path.Combine(dataFolder, "tm", "results")).FullName;
            foreach (var test in Array(job["tests"]))
            {
                foreach (var result in Array(test["results"]))
                {
                    var fileId = (string)result["objectUniqueIdentifier"];
                    var file = Path.Combine(jobFolder, "files", SafeName(fileId));
                    var imported = Path.Combine(resultsFolder, "tfs-" + SafeName(fileId) + ".json");
                    if (!File.Exists(file) || File.Exists(imported))
                        continue;
                    JToken measurement;
                    try { measurement = JToken.Parse(File.ReadAllText(file)); }
                    catch (Newtonsoft.Json.JsonException) { measurement = null; }
                    // A file in the form a plug-in posts to the measurement server (name, brief, measurement) is taken as posted.
                    var posted = (measurement as JObject)?["measurement"] is JObject ? (JObject)measurement : null;
                    var id = Guid.NewGuid().ToString();
                    File.WriteAllText(imported, new JObject
                    {
                        ["resultid"] = id,
                        ["name"] = posted?["name"] ?? result["fileName"],
                        ["status"] = "Processed",
                        ["importeddate"] = DateTime.UtcNow,
                        ["metadata"] = new JObject { ["resultid"] = fileId, ["jobId"] = job["objectUniqueIdentifier"], ["testId"] = test["objectUniqueIdentifier"], ["deviceName"] = (posted?["metadata"] as JObject)?["deviceName"] },
                        ["brief"] = posted?["brief"],
                        ["measurement"] = posted != null ? posted["measurement"] : measurement
                    }.ToString());
                }
            }
        }

        private static string JobFolder(string root, JObject session, string jobId)
        {
            return Path.Combine(root, SafeName((string)session["accountName"]), "jobs", SafeName(jobId.ToLowerInvariant()));
        }

        private static JObject ReadJob(string root, JObject session, string jobId)
        {
            var file = Path.Combine(JobFolder(root, session, jobId), "job.json");
            lock (Sync)
                return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
        }

        private static IEnumerable<JObject> ReadJobs(string root, JObject session)
        {
            var folder = Path.Combine(root, SafeName((string)session["accountName"]), "jobs");
            if (!Directory.Exists(folder))
                return new JObject[0];
            return Directory.GetDirectories(folder).Select(d => ReadJob(root, session, Path.GetFileName(d))).Where(j => j != null).ToList();
        }

        private static readonly string[] TestParts = { "tests", "testCategories", "testIdentifiers" };

        private static JObject WithoutTests(JObject job)
        {
            var copy = (JObject)job.DeepClone();
            foreach (var part in TestParts)
                copy.Remove(part);
            return copy;
        }

        private static JObject TestsOf(JObject job)
        {
            var tests = new JObject();
            foreach (var part in TestParts)
                tests[part] = job[part]?.DeepClone();
            return tests;
        }

        private static IEnumerable<JObject> Array(JToken token)
        {
            return (token as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();
        }

        private static string SafeName(string name)
        {
            var safe = string.Concat((name ?? string.Empty).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            return safe.Trim('.').Length == 0 ? "_" : safe;
        }

        private static IResult Ok(HttpContext context, JToken result)
        {
            return StubJson.Reply(context, 200, new JObject
            {
                ["data"] = new JObject { ["status"] = new JObject { ["flag"] = "success", ["code"] = "200", ["info"] = "OK" }, ["result"] = result }
            });
        }

        private static IResult Status(HttpContext context, int statusCode, string info)
        {
            return StubJson.Reply(context, statusCode, new JObject
            {
                ["data"] = new JObject { ["status"] = new JObject { ["flag"] = "error", ["code"] = statusCode.ToString(), ["info"] = info } }
            });
        }
    }
}
