/*
 * Builds plain HttpClient instances for the measurement and reporting services, each with its own
 * base address and response buffer limit. ResetNsUrlHandlers has an empty body and does nothing
 * here.
 */
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using System;
using System.Net.Http;

namespace Ralsanex.TestFlow.Plugin.Opm.Android
{
	public class AndroidUrlSessionHandlerService : IUrlSessionHandlerService
	{
		public HttpClient BuildMeasurementClient(string baseAddressMeasurement, int maxContentBuffer)
		{
			// new Uri throws if the address is not an absolute URI.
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

        public void ResetNsUrlHandlers()
        {
        }
    }
}
