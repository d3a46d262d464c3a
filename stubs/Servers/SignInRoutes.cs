// Stand-in for the sign-in (IAM) service that the job manager client's IUserAuthentication talks to:
// accounts of a user, log in, log out, session check and the forgot-password page. Users and their accounts come from
// data/signin/users.json; the sessions it opens are kept in data/signin/sessions.json, where the
// TestFlow routes look up the TFS_AUTH_TOKEN header.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public static class SignInRoutes
    {
        public static void Map(WebApplication app, string dataFolder)
        {
            var store = new SignInStore(dataFolder);

            app.MapPost("/iam/v1/accounts", async (HttpContext context) =>
            {
                var body = await StubJson.ReadBody(context);
                var user = store.FindUser((string)body["userId"]);
                var reason = SignInStore.CheckUser(user, (string)body["password"]);
                if (reason != null)
                    return StubJson.Reply(context, 401, new JObject { ["reason"] = reason });
                return StubJson.Reply(context, 200, new JObject { ["accounts"] = user["accounts"] ?? new JArray() });
            });

            app.MapPost("/iam/v1/login", async (HttpContext context) =>
            {
                var body = await StubJson.ReadBody(context);
                var user = store.FindUser((string)body["userId"]);
                var reason = SignInStore.CheckUser(user, (string)body["password"]);
                if (reason != null)
                    return StubJson.Reply(context, 401, new JObject { ["reason"] = reason });
                var accountName = (string)body["accountName"];
                var account = (user["accounts"] as JArray ?? new JArray()).FirstOrDefault(a => (string)a["accountName"] == accountName);
                if (account == null)
                    return StubJson.Reply(context, 401, new JObject { ["reason"] = "Account not exists" });
                var session = store.OpenSession((string)user["userId"], accountName, (string)body["clientName"]);
                return StubJson.Reply(context, 200, new JObject
                {
                    ["sessionToken"] = session["sessionToken"],
                    ["accessToken"] = session["accessToken"],
                    ["user"] = new JObject
                    {
                        ["userId"] = user["userId"],
                        ["firstName"] = user["firstName"],
                        ["lastName"] = user["lastName"]
                    },
                    ["account"] = account
                });
            });

            app.MapGet("/iam/v1/session", (HttpContext context) =>
            {
                var session = store.RenewAccessToken(context.Request.Headers["TFS_AUTH_TOKEN"]);
                if (session == null)
                    return StubJson.Reply(context, 401, new JObject { ["reason"] = "Session expired" });
                return StubJson.Reply(context, 200, new JObject { ["accessToken"] = session["accessToken"] });
            });

            // The forgot-password page the application shows in a web view; a request is recorded
            // in data/signin/password-requests.json.
            app.MapGet("/iam/forgot-password", () => Results.Content(
                "<html><body><h1>Recover password</h1><form method=\"post\">User <input name=\"userId\"/> <button type=\"submit\">Send</button></form></body></html>", "text/html"));

            app.MapPost("/iam/forgot-password", async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                var user = store.FindUser(form["userId"]);
                if (user == null)
                    return Results.Content("<html><body><p>No such user.</p></body></html>", "text/html", null, 404);
                store.RecordPasswordRequest((string)user["userId"]);
                return Results.Content($"<html><body><p>A reset link was sent to {(string)user["userId"]}.</p></body></html>", "text/html");
            });

            app.MapPost("/iam/v1/logout", (HttpContext context) =>
            {
                var closed = store.CloseSession(context.Request.Headers["TFS_AUTH_TOKEN"]);
                return StubJson.Reply(context, closed ? 200 : 401, new JObject());
            });
        }
    }

    /// <summary>Users from users.json and the open sessions in sessions.json (shared with the TestFlow routes).</summary>
    public class SignInStore
    {
        private static readonly object Sync = new object();
        private readonly string usersFile;
        private readonly string sessionsFile;

        public SignInStore(string dataFolder)
        {
            var folder = Path.Combine(dataFolder, "signin");
            Directory.CreateDirectory(folder);
            usersFile = Path.Combine(folder, "users.json");
            sessionsFile = Path.Combine(folder, "sessions.json");
        }

        public JObject FindUser(string userId)
        {
            if (string.IsNullOrEmpty(userId) || !File.Exists(usersFile))
                return null;
            var users = JArray.Parse(File.ReadAllText(usersFile));
            return users.OfType<JObject>().FirstOrDefault(u => string.Equals((string)u["userId"], userId.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The failure reason the client shows, or null when the user may sign in.</summary>
        public static string CheckUser(JObject user, string password)
        {
            if (user == null || (string)user["password"] != password)
                return "Invalid username or password";
            if (user["active"] != null && !(bool)user["active"])
                return "Inactive user";
            return null;
        }

        public JObject OpenSession(string userId, string accountName, string clientName)
        {
            lock (Sync)
            {
                var sessions = ReadSessions();
                var session = new JObject
                {
                    ["sessionToken"] = Guid.NewGuid().ToString("N"),
                    ["accessToken"] = Guid.NewGuid().ToString("N"),
                    ["userId"] = userId,
                    ["accountName"] = accountName,
                    ["clientName"] = clientName,
                    ["opened"] = DateTime.UtcNow
                };
                sessions[(string)session["sessionToken"]] = session;
                File.WriteAllText(sessionsFile, sessions.ToString());
                return session;
            }
        }

        /// <summary>The session of a session token, or null when none is open.</summary>
        public JObject FindSession(string sessionToken)
        {
            if (string.IsNullOrEmpty(sessionToken))
                return null;
            lock (Sync)
                return ReadSessions()[sessionToken] as JObject;
        }

        public JObject RenewAccessToken(string sessionToken)
        {
            if (string.IsNullOrEmpty(sessionToken))
                return null;
            lock (Sync)
            {
                var sessions = ReadSessions();
                if (!(sessions[sessionToken] is JObject session))
                    return null;
                session["accessToken"] = Guid.NewGuid().ToString("N");
                File.WriteAllText(sessionsFile, sessions.ToString());
                return session;
            }
        }

        public bool CloseSession(string sessionToken)
        {
            if (string.IsNullOrEmpty(sessionToken))
                return false;
            lock (Sync)
            {
                var sessions = ReadSessions();
                if (!sessions.Remove(sessionToken))
                    return false;
                File.WriteAllText(sessionsFile, sessions.ToString());
                return true;
            }
        }

        public void RecordPasswordRequest(string userId)
        {
            lock (Sync)
            {
                var file = Path.Combine(Path.GetDirectoryName(sessionsFile), "password-requests.json");
                var requests = File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
                requests.Add(new JObject { ["userId"] = userId, ["requested"] = DateTime.UtcNow });
                File.WriteAllText(file, requests.ToString());
            }
        }

        private JObject ReadSessions()
        {
            return File.Exists(sessionsFile) ? JObject.Parse(File.ReadAllText(sessionsFile)) : new JObject();
        }
    }

    /// <summary>JSON bodies in and out of the stand-in routes.</summary>
    public static class StubJson
    {
        public static async System.Threading.Tasks.Task<JObject> ReadBody(HttpContext context)
        {
            using (var reader = new StreamReader(context.Request.Body))
            {
                var text = await reader.ReadToEndAsync();
                return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            }
        }

        public static IResult Reply(HttpContext context, int statusCode, JToken body)
        {
            return Results.Content(body.ToString(Newtonsoft.Json.Formatting.None), "application/json", null, statusCode);
        }
    }
}
