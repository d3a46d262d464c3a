using Ralsanex.Opm.Core.Host;
using Ralsanex.TestFlow.Plugin.Opm.Android;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;

namespace Ralsanex.TestFlow.Plugin.Opm
{
    /// <summary>
    /// The OPM extension the host creates: binds the platform services that the shared plug-in
    /// code resolves through its Factory.
    /// </summary>
    public class OpmTestExtension : OpmTestExtensionBase
    {
        public OpmTestExtension()
        {
            // Each binding is a singleton, so state such as the report web view in
            // LocalReportService is shared by every consumer.
            Factory.IocInstance.BindAsSingleton<IHostEnvironment, HostEnvironment>();
            Factory.IocInstance.BindAsSingleton<IFileService, AndroidFileService>();
            Factory.IocInstance.BindAsSingleton<ILanguageService, AndroidLanguageService>();
            Factory.IocInstance.BindAsSingleton<ILocationService, AndroidLocationService>();
            Factory.IocInstance.BindAsSingleton<ITimeZoneService, AndroidTimeZoneService>();
            Factory.IocInstance.BindAsSingleton<IUrlSessionHandlerService, AndroidUrlSessionHandlerService>();
            Factory.IocInstance.BindAsSingleton<ILocalReportService, LocalReportService>();
        }
    }
}
