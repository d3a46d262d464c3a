using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Ralsanex.TestFlowNG.ViewModels
{
    /// <summary>
    /// The server addresses of one configuration (TestFlow, sign-in, measurement and reporting).
    /// </summary>
    public class ServerConfiguration
    {
        public string Name { get; set; }
        public string TFSWebApiAddress { get; set; }
        public string TFSWebPageRedirect { get; set; }
        public string IAMServerAddress { get; set; }
        public string IAMForgotPasswordAddress { get; set; }
        public string IAMClientId { get; set; }
        public string TMServerAddress { get; set; }
        public string TMMeasurementServerAddress { get; set; }
        public string TMReportingServerAddress { get; set; }
        public string TestFlowNotificationServer { get; set; }
    }

    /// <summary>
    /// Holds the server configurations read from the settings file shipped with the app
    /// (ServerConfigurations.json beside the app) and the one in use.
    /// </summary>
    public class ServerConfigurationService : INotifyPropertyChanged
    {
        public static readonly string PropertyCurrent = "Current";

        /// <summary>
        /// The client name given to the sign-in service.
        /// </summary>
        public static string ClientName => "tfm";

        public static readonly string SettingsFileName = "ServerConfigurations.json";

        private ServerConfiguration _current;

        public event PropertyChangedEventHandler PropertyChanged;

        public IList<ServerConfiguration> Configurations { get; private set; } = new List<ServerConfiguration>();

        /// <summary>
        /// Setting another configuration raises PropertyCurrent.
        /// </summary>
        public ServerConfiguration Current
        {
            get { return _current; }
            set
            {
                if (ReferenceEquals(_current, value))
                    return;
                _current = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyCurrent));
            }
        }

        /// <summary>
        /// Reads the configurations; the first one of the file is used.
        /// </summary>
        public void Load()
        {
            var path = Path.Combine(Path.GetDirectoryName(typeof(ServerConfigurationService).Assembly.Location), SettingsFileName);
            Configurations = JsonConvert.DeserializeObject<List<ServerConfiguration>>(File.ReadAllText(path));
            Current = Configurations.First();
        }
    }
}
