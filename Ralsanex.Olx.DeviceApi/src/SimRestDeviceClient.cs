/*
 * Wraps the device simulator's REST endpoints for one named session, so every request path starts
 * with session/{name}/. The command, its data length and its data are sent with PUT, and the
 * length and data are read back with GET. Info fields, the error code, and the forget-me, WLAN and
 * measurement states are also read with GET, and a POST starts an average test. All calls share
 * one HttpClient built in the constructor with the settings base address, the API key header and
 * an octet-stream Accept header. HTTP failures come back as false or null, while transport errors
 * and timeouts propagate as exceptions.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Easy.MessageHub;

namespace Ralsanex.Olx.DeviceApi
{
    internal class SimRestDeviceClient
    {
        private readonly IMessageHub _msgHub;
        private HttpClient _client;
        /// <summary>
        /// Set once and placed in every request path, so one instance addresses one simulator
        /// session.
        /// </summary>
        private string _sessionName;

        public SimRestDeviceClient(IMessageHub msgHub, IAppSettingsRepository appSettingsRepo, string sessionName)
        {
            _msgHub = msgHub;
            _sessionName = sessionName;

            // Relative paths below resolve against this base URI, so it needs a trailing slash to
            // keep its last segment. A null or malformed setting throws here, in the constructor.
            _client = new HttpClient()
            {
                BaseAddress = new Uri(appSettingsRepo.DeviceSimulatorBaseAddress)
            };

            // Default headers go out with every request made by this client.
            _client.DefaultRequestHeaders.Add("X-API-KEY", new[] { Simulator.ApiKey.Sha256 });
            _client.DefaultRequestHeaders.Accept.Clear();
            // Clearing first leaves octet-stream as the only accepted type, which matches the raw
            // byte bodies read below.
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/octet-stream"));
        }

        /// <summary>
        /// Sends the bytes as the raw request body and reports only whether the status was 2xx.
        /// </summary>
        public async Task<bool> PutCommandAsync(byte[] command)
        {
            var result = await _client.PutAsync($"session/{_sessionName}/command", new ByteArrayContent(command));
            return result.IsSuccessStatusCode;
        }

        public async Task<bool> PutCommandDataLengthAsync(byte[] length)
        {
            var result = await _client.PutAsync($"session/{_sessionName}/command/length", new ByteArrayContent(length));
            return result.IsSuccessStatusCode;
        }

        public async Task<bool> PutCommandDataAsync(byte[] data)
        {
            var result = await _client.PutAsync($"session/{_sessionName}/command/data", new ByteArrayContent(data));
            return result.IsSuccessStatusCode;
        }

        /// <summary>
        /// Returns the body bytes on a 2xx status and null otherwise, so callers must treat null as
        /// failure and an empty array as an empty reply.
        /// </summary>
        public async Task<byte[]> GetCommandDataLengthAsync()
        {
            var result = await _client.GetAsync($"session/{_sessionName}/command/length");
            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadAsByteArrayAsync();
            }

            return null;
        }

        public async Task<byte[]> GetCommandDataAsync()
        {
            var result = await _client.GetAsync($"session/{_sessionName}/command/data");
            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadAsByteArrayAsync();
            }

            return null;
        }

        public async Task<byte[]> GetCommandErrorCodeAsync()
        {
            var result = await _client.GetAsync($"session/{_sessionName}/command/errorCode");
            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadAsByteArrayAsync();
            }

            return null;
        }

        /// <summary>
        /// Each info getter passes a fixed field name, so this one requests session/{name}/info/sn.
        /// </summary>
        public async Task<byte[]> GetInfoSerialNumberAsync()
        {
            return await GetInfoFieldAsync("sn");
        }

        public async Task<byte[]> GetInfoFwRevisionAsync()
        {
            return await GetInfoFieldAsync("fwrev");
        }

        public async Task<byte[]> GetInfoHwRevisionAsync()
        {
            return await GetInfoFieldAsync("hwrev");
        }

        public async Task<byte[]> GetInfoManufacturerAsync()
        {
            return await GetInfoFieldAsync("manufacturer");
        }

        public async Task<byte[]> GetInfoModelAsync()
        {
            return await GetInfoFieldAsync("model");
        }

        /// <summary>
        /// Shared by the info getters, with the same null-on-failure rule as the command reads.
        /// </summary>
        private async Task<byte[]> GetInfoFieldAsync(string field)
        {
            var result = await _client.GetAsync($"session/{_sessionName}/info/{field}");
            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadAsByteArrayAsync();
            }
            return null;
        }

        public async Task<byte[]> GetForgetMeStateAsync()
        {
            var result = await _client.GetAsync($"session/{_sessionName}/forgetMe");
            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadAsByteArrayAsync();
            }

            return null;
        }

        public async Task<byte[]> GetWlanStateAsync()
        {
            var result = await _client.GetAsync($"session/{_sessionName}/wlanState");
            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadAsByteArrayAsync();
            }

            return null;
        }

        public async Task<byte[]> GetMeasurementStateAsync()
        {
            var result = await _client.GetAsync($"session/{_sessionName}/measurementState");
            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadAsByteArrayAsync();
            }

            return null;
        }

        /// <summary>
        /// Posts an empty string body, since only the status code is used.
        /// </summary>
        public async Task<bool> StartAvgTestAsync()
        {
            var result = await _client.PostAsync($"session/{_sessionName}/ui/avgTest", new StringContent(string.Empty));

            return result.IsSuccessStatusCode;
        }
    }
}
