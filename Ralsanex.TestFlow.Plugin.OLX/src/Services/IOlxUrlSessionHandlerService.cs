/*
 * Builds HttpClient instances for measurement and reporting endpoints from a base address and
 * maximum content buffer, and resets the URL session handlers.
 */
using System.Net.Http;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public interface IOlxUrlSessionHandlerService
    {
        HttpClient BuildMeasurementClient(string baseAddress, int maxContentBuffer);

        HttpClient BuildReportingClient(string baseAddress, int maxContentBuffer);

        void ResetNsUrlHandlers();
    }
}
