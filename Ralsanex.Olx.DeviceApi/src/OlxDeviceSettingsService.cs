/*
 * Controls device settings. It sets the device clock and manages WLAN: switching it up or down,
 * scanning, listing visible, saved and connected networks, connecting and forgetting networks. All
 * requests go to the command service's characteristics rather than to this service's own, as
 * opcodes with small payloads, and replies are JSON text parsed with Newtonsoft. The clock
 * encoding depends on the ApiVersion that the command service stores in DeviceConnectInfo; until
 * GetAndStoreMeasureJsonLookupAsync has run, version 0 is assumed. Failures other than
 * cancellation are absorbed and become empty lists, WifiNetwork.Empty or nothing.
 */
using Ralsanex.Olx.Core.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Ralsanex.Olx.Core;
using Newtonsoft.Json;
using Ralsanex.Olx.Core.Encoding;

namespace Ralsanex.Olx.DeviceApi
{
    internal class OlxDeviceSettingsService : OlxDeviceServiceBase, IOlxDeviceSettingsService
    {
        public OlxDeviceSettingsService(
            Easy.MessageHub.IMessageHub msgHub,
            IOlxSession session,
            ICommunicationAdapter adapter) : base(GattUuids.DeviceSettingsService, msgHub, session, adapter)
        {
        }

        public async Task SetSystemDateTimeAsync(TimeZoneInfo timeZone, CancellationToken cancellationToken)
        {
            try
            {
                // Stays 0 when the command service has no connection info yet, which selects the
                // first branch below.
                var apiVersion = 0;
                var connectionInfo = this.Session.DeviceCommandService.DeviceConnectInfo;
                if (connectionInfo != null)
                {
                    apiVersion = connectionInfo.ApiVersion;
                }

                // The round-trip "O" format keeps full precision, and because the value is UTC it
                // ends with a +00:00 offset.
                var datetimeData = DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture);
                if (timeZone != null)
                {
                    // A NUL character separates the timestamp from the serialized time zone.
                    // Without a zone, only the timestamp is sent.
                    datetimeData += '\0' + timeZone.ToSerializedString();
                }

                // API version 0 sends plain UTF-8 bytes with argument 0. Any other version sends
                // EncodeToBytes output with argument 1; for example, ApiVersion 2 takes the second
                // branch.
                if (apiVersion == 0)
                {
                    var data = System.Text.Encoding.UTF8.GetBytes(datetimeData);
                    await this.Adapter.SendBytesToDeviceAsync(this.Session,
                                                            GattUuids.DeviceCommandService,
                                                            GattUuids.Command,
                                                            GattUuids.CommandDataLength,
                                                            GattUuids.CommandData,
                                                            (byte)GattCmdCode.SetSystemDateTimeUtc,
                                                            data,
                                                            (byte)0,
                                                            null,
                                                            cancellationToken);
                }
                else
                {
                    var data = datetimeData.EncodeToBytes();
                    await this.Adapter.SendBytesToDeviceAsync(this.Session,
                                                            GattUuids.DeviceCommandService,
                                                            GattUuids.Command,
                                                            GattUuids.CommandDataLength,
                                                            GattUuids.CommandData,
                                                            (byte)GattCmdCode.SetSystemDateTimeUtc,
                                                            data,
                                                            (byte)1,
                                                            null,
                                                            cancellationToken);
                }
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        /// <summary>
        /// Sends the opcode with no payload and no cancellation token. A non-cancellation failure
        /// is absorbed, so the caller gets no sign that the command failed.
        /// </summary>
        public async Task TurnWlanUpAsync()
        {
            try
            {
                await this.Adapter.CallToDeviceAsync(this.Session,
                                                         GattUuids.DeviceCommandService,
                                                         GattUuids.Command,
                                                         (byte)GattCmdCode.TurnWlanUp,
                                                         null);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        /// <summary>
        /// Mirrors TurnWlanUpAsync with the TurnWlanDown opcode, including its error handling and
        /// lack of a cancellation token.
        /// </summary>
        public async Task TurnWlanDownAsync()
        {
            try
            {
                await this.Adapter.CallToDeviceAsync(this.Session,
                                                         GattUuids.DeviceCommandService,
                                                         GattUuids.Command,
                                                         (byte)GattCmdCode.TurnWlanDown,
                                                         null);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }
        /// <summary>
        /// The opcode carries no payload and nothing is returned, so the network list has to be
        /// fetched by a separate GetWlanScannedNetworks request.
        /// </summary>
        public async Task BeginWlanScanAsync()
        {
            try
            {
                await this.Adapter.CallToDeviceAsync(this.Session,
                                                         GattUuids.DeviceCommandService,
                                                         GattUuids.Command,
                                                         (byte)GattCmdCode.BeginWlanScan,
                                                         null);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }
        public async Task<List<WifiNetwork>> GetWlanScannedNetworksAsync(CancellationToken cancellationToken)
        {
            try
            {
                var deviceCommandResult = await this.Adapter.GetBytesFromDeviceAsync(this.Session,
                                                         GattUuids.DeviceCommandService,
                                                         GattUuids.Command,
                                                         GattUuids.CommandDataLength,
                                                         GattUuids.CommandData,
                                                         (byte)GattCmdCode.GetWlanScannedNetworks,
                                                         cancellationToken);
                // The reply text is parsed as a JSON array. A payload of JSON null gives null
                // here, not an empty list; only an exception produces the empty list.
                return JsonConvert.DeserializeObject<List<WifiNetwork>>(deviceCommandResult.Data.DecodeToString());
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                return new List<WifiNetwork>();
            }
        }

        public async Task<List<WifiEntry>> GetWlanSavedNetworksAsync(CancellationToken cancellationToken)
        {
            try
            {
                var deviceCommandResult = await this.Adapter.GetBytesFromDeviceAsync(this.Session,
                                                         GattUuids.DeviceCommandService,
                                                         GattUuids.Command,
                                                         GattUuids.CommandDataLength,
                                                         GattUuids.CommandData,
                                                         (byte)GattCmdCode.GetWlanSavedNetworks,
                                                         cancellationToken);
                // Saved networks come back as WifiEntry items, a different type from the scanned
                // WifiNetwork results.
                return JsonConvert.DeserializeObject<List<WifiEntry>>(deviceCommandResult.Data.DecodeToString());
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                return new List<WifiEntry>();
            }
        }

        public async Task<WifiNetwork> GetWlanConnectedNetworkAsync(CancellationToken cancellationToken)
        {
            try
            {
                var deviceCommandResult = await this.Adapter.GetBytesFromDeviceAsync(this.Session,
                                                         GattUuids.DeviceCommandService,
                                                         GattUuids.Command,
                                                         GattUuids.CommandDataLength,
                                                         GattUuids.CommandData,
                                                         (byte)GattCmdCode.GetWlanConnectedNetwork,
                                                         cancellationToken);
                return JsonConvert.DeserializeObject<WifiNetwork>(deviceCommandResult.Data.DecodeToString());
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                // A failure returns WifiNetwork.Empty instead of null, so callers can compare
                // against that value.
                return WifiNetwork.Empty;
            }
        }

        public async Task ConnectWlanNetworkAsync(WifiConnRequest request, CancellationToken cancellationToken)
        {
            try
            {
                // The request is serialised by Newtonsoft as compact JSON without indentation,
                // then converted with EncodeToBytes and sent under the ConnectWlanNetwork opcode.
                var data = JsonConvert.SerializeObject(request, Formatting.None).EncodeToBytes();
                await this.Adapter.SendBytesToDeviceAsync(this.Session,
                                                         GattUuids.DeviceCommandService,
                                                         GattUuids.Command,
                                                         GattUuids.CommandDataLength,
                                                         GattUuids.CommandData,
                                                         (byte)GattCmdCode.ConnectWlanNetwork,
                                                         data,
                                                         cancellationToken);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        public async Task ForgetWlanNetworkAsync(int networkId)
        {
            try
            {
                // The id travels as the 4 bytes from BitConverter in machine byte order; for
                // example, 5 becomes 05 00 00 00 on a little-endian machine.
                var bytes = BitConverter.GetBytes(networkId);

                await this.Adapter.CallToDeviceAsync(this.Session,
                                                         GattUuids.DeviceCommandService,
                                                         GattUuids.Command,
                                                         (byte)GattCmdCode.ForgetWlanNetwork,
                                                         bytes);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }
    }
}
