// Stand-in for the software-update server that the OPM plug-in (016 FirmwareDownloadService) asks for the latest PX1
// software: the latest configuration is data/softwareupdate/latest.json (products with their file names), the files are the
// other files of data/softwareupdate/. A product's "location" is the address of its file on this server; a file is served with
// its MD5 as ETag, which the plug-in checks.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public static class SoftwareUpdateRoutes
    {
        public static void Map(WebApplication app, string dataFolder)
        {
            var root = Path.Combine(dataFolder, "softwareupdate");

            // GET /{prefix}updateApi/v1/configurations/latest?device={serial}&tags={tags}; the DEV server has the prefix "dev3a".
            IResult Latest(HttpContext context)
            {
                var file = Path.Combine(root, "latest.json");
                if (string.IsNullOrEmpty(context.Request.Query["device"]) || !File.Exists(file))
                    return StubJson.Reply(context, 404, new JObject { ["error"] = "no configuration" });
                var configuration = JObject.Parse(File.ReadAllText(file));
                foreach (var product in (configuration["products"] as JArray ?? new JArray()).OfType<JObject>())
                    product["location"] = $"{context.Request.Scheme}://{context.Request.Host}/updateApi/v1/files/{Uri.EscapeDataString((string)product["fileName"])}";
                return StubJson.Reply(context, 200, configuration);
            }

            app.MapGet("/updateApi/v1/configurations/latest", Latest);
            app.MapGet("/dev3aupdateApi/v1/configurations/latest", Latest);

            app.MapGet("/updateApi/v1/files/{fileName}", (HttpContext context, string fileName) =>
            {
                var path = Path.Combine(root, Path.GetFileName(fileName));
                if (Path.GetFileName(fileName) == "latest.json" || !File.Exists(path))
                    return Results.NotFound();
                var bytes = File.ReadAllBytes(path);
                context.Response.Headers["ETag"] = "\"" + Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant() + "\"";
                return Results.File(bytes, "application/octet-stream", Path.GetFileName(path));
            });
        }
    }
}
