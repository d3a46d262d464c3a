/*
 * Builds the job manager's client configuration from the current server settings and keeps it in
 * step when those settings change. The constructor builds and registers the configuration once,
 * then subscribes to the server configuration service. Building creates the jobs folder, binds log
 * categories and chains the persistence, disk, server and authentication options. When the current
 * server changes, the same configuration object is edited in place rather than rebuilt, so
 * JobManager and the service factory keep the instance they were given.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNG.ViewModels.Services;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Services
{
    public class JobManagerConfigurator
    {
        /// <summary>
        /// Set once by ConfigureJobManager and never replaced; later server changes edit its option
        /// objects in place.
        /// </summary>
        private IJobManagerConfiguration _jobManagerConfiguration;
        private readonly ServerConfigurationService _configurationService;
        private readonly ServiceFactory _serviceFactory;
        private readonly IApplication _application;

        public JobManagerConfigurator(ServerConfigurationService configurationService, ServiceFactory serviceFactory, IApplication application)
        {
            _configurationService = configurationService;
            _serviceFactory = serviceFactory;
            _application = application;

            // Configures before subscribing, so a change handler never runs while the
            // configuration is still null.
            ConfigureJobManager();
            _configurationService.PropertyChanged += ConfigurationServiceOnChanged;
        }

        private void ConfigureJobManager()
        {
            // Only the first call builds and registers the configuration; later calls return at
            // once, so JobManager.Configure runs at most once per instance.
            if (_jobManagerConfiguration != null)
            {
                return;
            }
            _jobManagerConfiguration = CreateJobManagerConfiguration();
            JobManager.Configure(_jobManagerConfiguration);

            // Receives the same instance passed to JobManager.Configure, so edits made in
            // UpdateJobManagerServerConfiguration apply to both.
            _serviceFactory.SetConfigurationOptions(_jobManagerConfiguration);
        }

        private IJobManagerConfiguration CreateJobManagerConfiguration()
        {
            // LifestylePerJob is chained directly onto the client information; the options added
            // below extend the object it returns.
            var jobManagerConfiguration = Configuration.ClientInformation("tfm", getClientInformation())
                                                       .LifestylePerJob();

            var jobFolderPath = Constants.JobsFolder;
            var serverConfiguration = _configurationService.Current;
            // The jobs folder is created before it is passed as the path for local persistence and
            // disk management.
            CreateJobDirectory(jobFolderPath);
            ConfigureLogs(jobFolderPath, jobManagerConfiguration);

            // All three server-facing option groups read TFSWebApiAddress from the same snapshot
            // of Current, taken once above.
            jobManagerConfiguration
                   .AddLocalPersistency(
                    new LocalPersistencyOptions
                    { Path = jobFolderPath, IsHistoryRequire = true })
                   .AddStreamPersistency(
                    new StreamPersistencyOptions { ServerAddress = serverConfiguration.TFSWebApiAddress })
                   .AddDiskManagerConfiguration(new DiskManagerOptions
                   {
                       Path = jobFolderPath,
                       FreeSpaceRequiredBeforeJobDownload = 5,
                       SizeUnit = SizeUnit.SizeUnits.GB
                   })
                   .AddTFSConfiguration(new TFSCommunicationOptions
                   {
                       Name = "TFS Server Configuration",
                       ServerList = new Dictionary<ServerNames, string>
                       {
                           {ServerNames.TFSServer, serverConfiguration.TFSWebApiAddress},
                           {ServerNames.TMServer, serverConfiguration.TMServerAddress}
                       }
                   })
                   .AddAuthenticationCapability(new UserAuthenticationOptions
                   {
                       IAMServerAddress = serverConfiguration.IAMServerAddress,
                       TestFlowServerAddress = serverConfiguration.TFSWebApiAddress,
                       TFSWebPageRedirect = serverConfiguration.TFSWebPageRedirect,
                       IAMClientId = serverConfiguration.IAMClientId
                   });
            return jobManagerConfiguration;
        }

        private void ConfigurationServiceOnChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to other properties of the service are ignored; only a new Current triggers
            // the refresh.
            if (e.PropertyName == ServerConfigurationService.PropertyCurrent)
            {
                UpdateJobManagerServerConfiguration();
            }
        }

        private void UpdateJobManagerServerConfiguration()
        {
            var serverConfiguration = _configurationService.Current;
            // The synchronization service is re-initialised with the new Web API address before
            // the job manager options are updated.
            SynchronizationService.Instance.Initialize(serverConfiguration.TFSWebApiAddress);
            _jobManagerConfiguration.StreamPersistencyOptions.ServerAddress = serverConfiguration.TFSWebApiAddress;

            var tfsOptions = _jobManagerConfiguration.TFSCommunicationOptions;
            // A new dictionary replaces the list instead of editing the old one, so both entries
            // always come from the same server configuration.
            tfsOptions.ServerList = new Dictionary<ServerNames, string>
            {
                {ServerNames.TFSServer, serverConfiguration.TFSWebApiAddress},
                {ServerNames.TMServer, serverConfiguration.TMServerAddress}
            };
            // The server addresses, TFSWebPageRedirect and IAMClientId are refreshed here.
            _jobManagerConfiguration.UserAuthenticationOptions.IAMServerAddress = serverConfiguration.IAMServerAddress;
            _jobManagerConfiguration.UserAuthenticationOptions.TestFlowServerAddress = serverConfiguration.TFSWebApiAddress;
            _jobManagerConfiguration.UserAuthenticationOptions.TFSWebPageRedirect = serverConfiguration.TFSWebPageRedirect;
            _jobManagerConfiguration.UserAuthenticationOptions.IAMClientId = serverConfiguration.IAMClientId;
        }

        private ClientInformation getClientInformation()
        {
            // Serial number and device model are sent as empty strings. The operating system is
            // the platform name and version joined by a space, for example "iOS" and 14.2 give
            // "iOS 14.2".
            var deviceInfo = new ClientInformation
            {
                UserAgent = "tfm",
                SerialNumber = string.Empty,
                DeviceModel = string.Empty,
                OperatingSystem = Device.RuntimePlatform + " " + DeviceInfo.Version
            };
            return deviceInfo;
        }

        private void ConfigureLogs(string jobFolderPath, IJobManagerConfiguration jobMangerConfiguration)
        {
            // Each of the six job transfer types is bound to the "Job" log category before
            // JobManager.ConfigureLogs runs.
            Log.BindCategory(typeof(JobDownloadService), "Job");
            Log.BindCategory(typeof(JobUploadService), "Job");
            Log.BindCategory(typeof(JobDownloadUploadService), "Job");
            Log.BindCategory(typeof(DownloadUploadManager), "Job");
            Log.BindCategory(typeof(ServerJobDownLoader), "Job");
            Log.BindCategory(typeof(ServerJobUploader), "Job");
            JobManager.ConfigureLogs();
            var jobManagerFolder = jobFolderPath;
            // CreateJobDirectory has usually made the folder already; this check makes a second
            // creation a no-op.
            if (!Directory.Exists(jobManagerFolder))
            {
                Directory.CreateDirectory(jobManagerFolder);
            }
        }

        private void CreateJobDirectory(string jobFolderPath)
        {
            if (!Directory.Exists(jobFolderPath))
            {
                Directory.CreateDirectory(jobFolderPath);
            }
        }
    }
}
