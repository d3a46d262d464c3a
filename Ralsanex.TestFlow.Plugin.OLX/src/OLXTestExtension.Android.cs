/*
 * Registers the Android implementation of each platform service with the plugin's Factory as a
 * singleton. As a result, one LocalReportService, with its single WebView and event subscription,
 * serves every report request.
 */
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Android;
using Ralsanex.TestFlow.Plugin.OLX.Services;

namespace Ralsanex.TestFlow.Plugin.OLX
{
	public class OLXTestExtension : OLXTestExtensionBase
	{
		public OLXTestExtension()
		{
			Factory.BindAsSingleton<IHostEnvironment, HostEnvironment>();
			Factory.BindAsSingleton<IFileService, AndroidFileService>();
			Factory.BindAsSingleton<ITimeZoneService, AndroidTimeZoneService>();
			Factory.BindAsSingleton<IOlxUrlSessionHandlerService, AndroidOlxUrlSessionHandlerService>();
			Factory.BindAsSingleton<ILocationService, AndroidLocationService>();
			Factory.BindAsSingleton<ILocalReportService, LocalReportService>();
		}
	}
}
