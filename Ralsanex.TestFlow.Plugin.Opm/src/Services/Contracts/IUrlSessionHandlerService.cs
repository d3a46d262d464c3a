using System.Net.Http;
namespace Ralsanex.TestFlow.Plugin.Opm.Services.Contracts
{
    /// <summary>
    /// Builds HttpClient instances with a maximum response content buffer. The reset call drops the
    /// cached platform URL handlers.
    /// </summary>
    public interface IUrlSessionHandlerService
    {
        /// <summary>
        /// Builds the measurement client.
        /// </summary>
        /// <param name="baseAddress">The base address.</param>
        /// <returns></returns>
        HttpClient BuildMeasurementClient(string baseAddress, int maxContentBuffer);

        /// <summary>
        /// Builds the reporting client.
        /// </summary>
        /// <param name="baseAddress">The base address.</param>
        /// <returns></returns>
        HttpClient BuildReportingClient(string baseAddress, int maxContentBuffer);

        /// <summary>
        /// Resets the ns URL handlers.
        /// </summary>
        void ResetNsUrlHandlers();
    }
}
