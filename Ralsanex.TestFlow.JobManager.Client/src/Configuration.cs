using System.Collections.Generic;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.TFSCommunication;

namespace Ralsanex.TestFlow.JobManager.Client
{
    /// <summary>
    /// Entry of the fluent job manager configuration: the client that talks to the servers.
    /// </summary>
    public static class Configuration
    {
        public static IJobManagerConfiguration ClientInformation(string userAgent, ClientInformation clientInformation)
        {
            clientInformation.UserAgent = userAgent;
            return new JobManagerConfiguration { ClientInformation = clientInformation };
        }
    }

    internal class JobManagerConfiguration : IJobManagerConfiguration
    {
        public ClientInformation ClientInformation { get; set; }

        public LocalPersistencyOptions LocalPersistencyOptions { get; private set; }

        public StreamPersistencyOptions StreamPersistencyOptions { get; private set; }

        public DiskManagerOptions DiskManagerOptions { get; private set; }

        public TFSCommunicationOptions TFSCommunicationOptions { get; private set; }

        public UserAuthenticationOptions UserAuthenticationOptions { get; private set; }

        public bool IsLifestylePerJob { get; private set; }

        public IJobManagerConfiguration LifestylePerJob()
        {
            IsLifestylePerJob = true;
            return this;
        }

        public IJobManagerConfiguration AddLocalPersistency(LocalPersistencyOptions options)
        {
            LocalPersistencyOptions = options;
            return this;
        }

        public IJobManagerConfiguration AddStreamPersistency(StreamPersistencyOptions options)
        {
            StreamPersistencyOptions = options;
            return this;
        }

        public IJobManagerConfiguration AddDiskManagerConfiguration(DiskManagerOptions options)
        {
            DiskManagerOptions = options;
            return this;
        }

        public IJobManagerConfiguration AddTFSConfiguration(TFSCommunicationOptions options)
        {
            TFSCommunicationOptions = options;
            return this;
        }

        public IJobManagerConfiguration AddAuthenticationCapability(UserAuthenticationOptions options)
        {
            UserAuthenticationOptions = options;
            return this;
        }
    }

    public class ClientInformation
    {
        public string UserAgent { get; set; }

        public string SerialNumber { get; set; }

        public string DeviceModel { get; set; }

        public string OperatingSystem { get; set; }
    }

    /// <summary>
    /// The local job store: the jobs folder (each user's jobs below it) and whether test history is kept.
    /// </summary>
    public class LocalPersistencyOptions : ILocalPersistencyOptions
    {
        public string Name { get; set; } = "Local Persistency";

        public string Path { get; set; }

        public bool IsHistoryRequire { get; set; }
    }

    /// <summary>
    /// The TestFlow server the jobs are streamed to and from.
    /// </summary>
    public class StreamPersistencyOptions
    {
        public string ServerAddress { get; set; }
    }

    /// <summary>
    /// The free space a job download needs on the disk that holds the jobs folder.
    /// </summary>
    public class DiskManagerOptions
    {
        public string Path { get; set; }

        public int FreeSpaceRequiredBeforeJobDownload { get; set; }

        public SizeUnit.SizeUnits SizeUnit { get; set; }
    }

    public class SizeUnit
    {
        public enum SizeUnits
        {
            Byte,
            KB,
            MB,
            GB
        }
    }

    public enum ServerNames
    {
        TFSServer,
        TMServer
    }

    public class TFSCommunicationOptions : ITFSCommunicationOptions
    {
        public string Name { get; set; }

        public Dictionary<ServerNames, string> ServerList { get; set; } = new Dictionary<ServerNames, string>();

        public string TFSServerAddress => ServerList != null && ServerList.TryGetValue(ServerNames.TFSServer, out var address) ? address : null;
    }

    /// <summary>
    /// The sign-in service and the TestFlow server the signed-in session is for.
    /// </summary>
    public class UserAuthenticationOptions
    {
        public string IAMServerAddress { get; set; }

        public string TestFlowServerAddress { get; set; }

        public string TFSWebPageRedirect { get; set; }

        public string IAMClientId { get; set; }
    }
}

namespace Ralsanex.TestFlow.JobManager.Definitions
{
    using Ralsanex.TestFlow.JobManager.Client;

    /// <summary>
    /// What the job manager works with: the local job store, the TestFlow server and the sign-in service.
    /// Declared in this assembly since its members are the client's option classes; 003 and 020 both
    /// see it through the Definitions namespace.
    /// </summary>
    public interface IJobManagerConfiguration
    {
        ClientInformation ClientInformation { get; }

        LocalPersistencyOptions LocalPersistencyOptions { get; }

        StreamPersistencyOptions StreamPersistencyOptions { get; }

        DiskManagerOptions DiskManagerOptions { get; }

        TFSCommunicationOptions TFSCommunicationOptions { get; }

        UserAuthenticationOptions UserAuthenticationOptions { get; }

        bool IsLifestylePerJob { get; }

        IJobManagerConfiguration LifestylePerJob();

        IJobManagerConfiguration AddLocalPersistency(LocalPersistencyOptions options);

        IJobManagerConfiguration AddStreamPersistency(StreamPersistencyOptions options);

        IJobManagerConfiguration AddDiskManagerConfiguration(DiskManagerOptions options);

        IJobManagerConfiguration AddTFSConfiguration(TFSCommunicationOptions options);

        IJobManagerConfiguration AddAuthenticationCapability(UserAuthenticationOptions options);
    }

}
