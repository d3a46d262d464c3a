using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.TFSCommunication;

namespace Ralsanex.TestFlowNG.ViewModels
{
    /// <summary>
    /// Factory of the job services; they talk to the servers of the job manager configuration
    /// handed over by SetConfigurationOptions.
    /// </summary>
    public class ServiceFactory : Factory
    {
        public ServiceFactory(IIoc ioc) : base(ioc)
        {
        }

        public void SetConfigurationOptions(IJobManagerConfiguration configuration)
        {
            Kernel.BindToInstanceAsSingleton<ITFSCommunicationOptions>(configuration.TFSCommunicationOptions);
        }
    }
}
