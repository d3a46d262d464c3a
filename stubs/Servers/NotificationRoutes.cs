// Stand-in for the notice file that 003's TestFlowNotificationService reads at start and on resume
// (019 ServerConfigurations.json: TestFlowNotificationServer = .../notification): the XML file
// data/notification/notification.xml, served as stored. Without the file there is no notice (404).
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    public static class NotificationRoutes
    {
        public static void Map(WebApplication app, string dataFolder)
        {
            var file = Path.Combine(dataFolder, "notification", "notification.xml");

            app.MapGet("/notification", () => File.Exists(file) ? Results.Text(File.ReadAllText(file), "application/xml") : Results.NotFound());
        }
    }
}
