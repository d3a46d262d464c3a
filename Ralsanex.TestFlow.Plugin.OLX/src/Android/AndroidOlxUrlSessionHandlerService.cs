/*
 * Builds plain HttpClient instances for the measurement and reporting endpoints. Each call returns
 * a new client with the given base address and response buffer limit. The Uri constructor throws
 * on a relative or malformed address.
 */
using Ralsanex.TestFlow.Plugin.OLX.Services;
using System;
using System.Net.Http;

namespace Ralsanex.TestFlow.Plugin.OLX.Android
{
	public class AndroidOlxUrlSessionHandlerService : IOlxUrlSessionHandlerService
	{
		public HttpClient BuildMeasurementClient(string baseAddressMeasurement, int maxContentBuffer)
		{
			return new HttpClient
			{
				BaseAddress = new Uri(baseAddressMeasurement),
				MaxResponseContentBufferSize = maxContentBuffer
			};
		}

		public HttpClient BuildReportingClient(string baseAddressReporting, int maxContentBuffer)
		{
			return new HttpClient
			{
				BaseAddress = new Uri(baseAddressReporting),
				MaxResponseContentBufferSize = maxContentBuffer
			};
		}

        /// <summary>
        /// Nothing to reset on Android.
        /// </summary>
        public void ResetNsUrlHandlers()
        {
        }
    }
}
