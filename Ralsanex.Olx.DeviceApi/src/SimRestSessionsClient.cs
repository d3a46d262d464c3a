/*
 * Implements ISimSessionsClient over the simulator REST API with one HttpClient that carries the
 * settings base address, the API key header and a JSON Accept header. Inactive sessions are
 * deserialized from JSON with Json.NET. A session is activated with POST and deactivated with
 * DELETE on session/{name}.
 */
#define DEBUG

#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Ralsanex.Olx.Core;
using Newtonsoft.Json;

namespace Ralsanex.Olx.DeviceApi
{
    internal class SimRestSessionsClient : ISimSessionsClient
    {
        private HttpClient _client;

        public SimRestSessionsClient(IAppSettingsRepository appSettingsRepo)
        {
            _client = new HttpClient()
            {
                BaseAddress = new Uri(appSettingsRepo.DeviceSimulatorBaseAddress)
            };

            _client.DefaultRequestHeaders.Add("X-API-KEY", new[] { Simulator.ApiKey.Sha256 });
            _client.DefaultRequestHeaders.Accept.Clear();
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        public async Task<bool> PingAsync()
        {
            try
            {
                var result = await _client.GetAsync("session");

                // A 401 still counts as reachable because the server answered. Only an
                // HttpRequestException gives false, and other exceptions such as timeouts
                // propagate.
                return result.IsSuccessStatusCode || result.StatusCode == HttpStatusCode.Unauthorized;
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }

        public async Task<List<DeviceIdentity>> GetInactiveSessionsAsync()
        {
            var result = await _client.GetAsync("session/list/inactive");

            if (result.IsSuccessStatusCode)
            {
                // A non-2xx status returns null, and a JSON body of null also yields null.
                return await Task.FromResult(JsonConvert.DeserializeObject<List<DeviceIdentity>>(await result.Content.ReadAsStringAsync()));
            }

            return null;
        }

        public async Task<bool> ActivateSessionAsync(string sessionName)
        {
            var result = await _client.PostAsync($"session/{sessionName}", new StringContent(string.Empty));

            return result.IsSuccessStatusCode;
        }

        public async Task DeactivateSessionAsync(string sessionName)
        {
            // The response status is not checked, so a failed delete returns normally.
            await _client.DeleteAsync($"session/{sessionName}");
        }
    }
}
