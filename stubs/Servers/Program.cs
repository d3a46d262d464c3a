// Stand-in for the servers the program calls (TestFlow, sign-in, measurement and reporting, notices,
// software update, OX1 device simulator): one ASP.NET program bound to 127.0.0.1. Each area adds a static
// class whose name ends in "Routes" with a method Map(WebApplication app, string dataFolder); the routes
// store what they are sent under the data folder and answer from it.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

namespace Servers
{
    public static class StubServers
    {
        /// <summary>The address the servers listen on: setting SERVERS_URL, default http://127.0.0.1:5090.</summary>
        public static string DefaultUrl => Environment.GetEnvironmentVariable("SERVERS_URL") ?? "http://127.0.0.1:5090";

        /// <summary>Builds the servers on <paramref name="url"/> over <paramref name="dataFolder"/>, seeded from the shipped data.</summary>
        public static WebApplication Create(string url, string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            var seed = Path.Combine(AppContext.BaseDirectory, "data");
            if (Directory.Exists(seed) && Path.GetFullPath(seed) != Path.GetFullPath(dataFolder))
            {
                foreach (var file in Directory.GetFiles(seed, "*", SearchOption.AllDirectories))
                {
                    var target = Path.Combine(dataFolder, Path.GetRelativePath(seed, file));
                    if (File.Exists(target))
                        continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
            }
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ApplicationName = "Servers", ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            foreach (var routes in typeof(StubServers).Assembly.GetTypes().Where(t => t.IsClass && t.IsAbstract && t.IsSealed && t.Name.EndsWith("Routes")).OrderBy(t => t.Name))
                routes.GetMethod("Map", BindingFlags.Public | BindingFlags.Static)?.Invoke(null, new object[] { app, dataFolder });
            return app;
        }

        public static void Main(string[] args)
        {
            var data = Environment.GetEnvironmentVariable("SERVERS_DATA") ?? Path.Combine(Path.GetTempPath(), "testflow-servers");
            var url = args.Length > 0 ? args[0] : DefaultUrl;
            Console.WriteLine($"servers: listening on {url}, data in {data}");
            Create(url, data).Run();
        }
    }
}
