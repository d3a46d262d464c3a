using System;
using System.IO;
using System.Threading;
using System.Text;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.Opm.Core;
using Ralsanex.Opm.Core.Model;
using System.Security.Cryptography;

namespace Ralsanex.Opm.BleDeviceApi
{
	/// <summary>
	/// OPM firmware update.
	/// </summary>
	public sealed class OpmFirmwareUpdateService : OpmDeviceServiceBase, IOpmFirmwareUpdateService
	{
		private const int BLE_HEADER_BYTES = 3;

		private bool isNotifyCallbackRegistered;
		private MemoryStream firmwareByteStream;
		private readonly int effectiveMtu;
		private readonly CancellationTokenSource cancellationSourceForReset;

		/// <summary>
		/// Occurs when check for update request is notified.
		/// </summary>
		public event EventHandler<CheckForUpdateEventArgs> CheckForUpdateNotification;

		/// <summary>
		/// Occurs when firmware update command request is notified.
		/// </summary>
		public event EventHandler<FirmwareUpdateCommandEventArgs> FirmwareUpdateCommandNotification;

		/// <summary>
		/// Occurs when firmware update state request is notified.
		/// </summary>
		public event EventHandler<FirmwareUpdateStateEventArgs> FirmwareUpdateStateNotification;

		/// <summary>
		/// Occurs when firmware update error request is notified.
		/// </summary>
		public event EventHandler<FirmwareUpdateErrorEventArgs> FirmwareUpdateErrorNotification;

		/// <summary>
		/// Initializes new instance of OPM firmware update service.
		/// </summary>
		/// <param name="msgHub">Message hub for system notifications.</param>
		/// <param name="session">OPM session information.</param>
		/// <param name="adapter">OPM device adapter service interface.</param>
		public OpmFirmwareUpdateService(IMessageHub msgHub, IOpmSession session, ICommunicationAdapter adapter)
			: base(GattUuids.FirmwareUpdateService, msgHub, session, adapter)
		{
			// This is the room left for one write after the header bytes. For example, an Mtu of
			// 23 gives 20.
			effectiveMtu = session.Mtu - BLE_HEADER_BYTES;
			cancellationSourceForReset = new CancellationTokenSource();
		}

		public async Task RegisterNotifyCallbackAsync()
		{
			// Guarded by the flag so repeated calls do not register twice.
			if (!isNotifyCallbackRegistered)
			{
				// Characteristics are cached first so that unregistering can find them later.
				await GetCharacteristicAsync(GattUuids.UpdateErrorHandling);
				await GetCharacteristicAsync(GattUuids.CheckForUpdateRequest);
				await GetCharacteristicAsync(GattUuids.FirmwareUpdateCommand);
				await GetCharacteristicAsync(GattUuids.FirmwareUpdateState);

				await RegisterNotifyCallbackAsync(GattUuids.UpdateErrorHandling, UpdateErrorHandlingCallback, null);
				await RegisterNotifyCallbackAsync(GattUuids.CheckForUpdateRequest, CheckForUpdateRequestCallback, null);
				await RegisterNotifyCallbackAsync(GattUuids.FirmwareUpdateCommand, FirmwareUpdateCommandCallback, null);
				await RegisterNotifyCallbackAsync(GattUuids.FirmwareUpdateState, FirmwareUpdateStateCallback, null);

				// The flag is set only after all four registrations succeed. A failure partway
				// leaves some callbacks registered while the flag stays false.
				isNotifyCallbackRegistered = true;
			}
		}

		public async Task UnregisterNotifyCallbackAsync()
		{
			try
			{
				if (isNotifyCallbackRegistered)
				{
					await UnregisterNotifyCallbackAsync(GattUuids.CheckForUpdateRequest);
					await UnregisterNotifyCallbackAsync(GattUuids.FirmwareUpdateCommand);
					await UnregisterNotifyCallbackAsync(GattUuids.FirmwareUpdateState);
					await UnregisterNotifyCallbackAsync(GattUuids.UpdateErrorHandling);
				}
			}
			catch (Exception)
			{
				//nop
			}
			finally
			{
				// Runs even after a failure, so the cache is always emptied and a later register
				// starts from scratch.
				CleanupCharacteristicList();
				isNotifyCallbackRegistered = false;
			}
		 
		}

		/// <summary>
		/// Get OPM software tags.
		/// </summary>
		public async Task<string> GetSoftwareTagsAsync()
		{
			const char nullExtraCharacter = '\0';

			byte[] value = await Adapter.GetValueAsync(Session, GattUuids.FirmwareUpdateService, GattUuids.SoftwareTags);

			// The device value may carry trailing NUL padding, which is removed here.
			return Encoding.UTF8.GetString(value).TrimEnd(new char[] { nullExtraCharacter });
		}

		/// <summary>
		/// Get OPM firmware state.
		/// </summary>
		public async Task<byte> GetFirmwareStateAsync(CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			byte[] value = await Adapter.GetValueAsync(Session, GattUuids.FirmwareUpdateService, GattUuids.FirmwareUpdateState);
			// Only the first byte is used as the state.
			return value[0];
		}

		/// <summary>
		/// Setup a space for firmware file.
		/// </summary>
		/// <param name="fileSize">File size in bytes.</param>
		/// <param name="cancellationToken">Token for operation cancellation.</param>
		public async Task ReserveFirmwareSpaceAsync(ulong fileSize, CancellationToken cancellationToken)
		{
			// Opcode 0x04 is followed by the 8-byte size in BitConverter byte order (little-endian
			// on common platforms). For example, a size of 1000 gives 04 E8 03 00 00 00 00 00 00.
			byte[] bffwSize = BitConverter.GetBytes(fileSize);
			byte[] packet = new byte[9];
			packet[0] = FirmwareUpdateCommandOpcode.OPCODE_RESERVE_FIRMWARE_SPACE;
			Buffer.BlockCopy(bffwSize, 0, packet, 1, bffwSize.Length);

			cancellationToken.ThrowIfCancellationRequested();
			await Adapter.CallToDeviceAsync(Session, GattUuids.FirmwareUpdateService, GattUuids.FirmwareUpdateCommand, packet, cancellationToken);

		}

		/// <summary>
		/// Setup data transfer mechanism to send of firmware file.
		/// </summary>
		/// <param name="fileName">OPM firmware file path.</param>
		public void SetupDataTransfer(string fileName)
		{
			// The whole image is held in memory for the chunked upload.
			byte[] byteArray = File.ReadAllBytes(fileName);
			firmwareByteStream = new MemoryStream(byteArray);
		}

		/// <summary>
		/// Reset firmware transfer data mechanism.
		/// </summary>
		public void ResetDataTransfer()
		{
			// After this, PushNewFirmwareData sends nothing until SetupDataTransfer runs again.
			firmwareByteStream = null;
		}

		/// <summary>
		/// Transfer next portion of firmware data to OPM device.
		/// </summary>
		/// <param name="cancellationToken">Token for operation cancellation.</param>
		public async Task PushNewFirmwareData(CancellationToken cancellationToken)
		{
			// Failures, cancellation included, are passed on to the caller.
			try
			{
				if (firmwareByteStream != null)
				{
					// Each call sends one chunk and advances the stream. Nothing is sent when
					// there is no stream or it is exhausted.
					if (firmwareByteStream.Position < firmwareByteStream.Length)
					{
						long bytesLeftToTransfer = firmwareByteStream.Length - firmwareByteStream.Position;
						byte[] packet;
						// The opcode byte uses one slot, so a full packet carries effectiveMtu - 1
						// data bytes. With effectiveMtu 20 and 50 bytes, the packets are 20, 20
						// and 13 bytes long, carrying 19, 19 and 12 data bytes.
						if (bytesLeftToTransfer >= effectiveMtu)
						{
							packet = new byte[effectiveMtu];
						}
						else
						{
							packet = new byte[bytesLeftToTransfer + 1];
						}
						packet[0] = FirmwareUpdateCommandOpcode.OPCODE_PUSH_NEW_FIRMWARE_DATA;
						long chunkStart = firmwareByteStream.Position;
						firmwareByteStream.Read(packet, 1, packet.Length - 1);
						try
						{
							cancellationToken.ThrowIfCancellationRequested();
							await Adapter.CallToDeviceAsync(Session, GattUuids.FirmwareUpdateService, GattUuids.FirmwareUpdateCommand, packet, cancellationToken);
						}
						catch (Exception)
						{
							// Rewind so the same chunk is sent again on the next call.
							firmwareByteStream.Position = chunkStart;
							throw;
						}
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Validate firmware file.
		/// </summary>
		/// <param name="fileName">OPM firmware file path.</param>
		/// <param name="cancellationToken">Token for operation cancellation.</param>
		public async Task ValidateFirmwareData(string fileName, CancellationToken cancellationToken)
		{
			// Failures, cancellation included, are passed on to the caller.
			try
			{
				byte[] hash;
				using (Stream stream = File.OpenRead(fileName))
				{
					// The MD5 hash is 16 bytes, so the packet is 17 bytes: opcode 0x02 followed by
					// the hash.
					hash = MD5.Create().ComputeHash(stream);
				}

				byte[] packet = new byte[1 + hash.Length];
				packet[0] = FirmwareUpdateCommandOpcode.OPCODE_VALIDATE_FIRMWARE_DATA;
				Buffer.BlockCopy(hash, 0, packet, 1, hash.Length);
				cancellationToken.ThrowIfCancellationRequested();
				await Adapter.CallToDeviceAsync(Session, GattUuids.FirmwareUpdateService, GattUuids.FirmwareUpdateCommand, packet, cancellationToken);
			}
			catch (Exception)
			{ 
				throw;
			}
		}

		/// <summary>
		/// Update firmware.
		/// </summary>
		/// <param name="cancellationToken">Token for operation cancellation.</param>
		public async Task UpdateFirmwareData(CancellationToken cancellationToken)
		{
			// Failures, cancellation included, are passed on to the caller.
			try
			{
				byte[] packet = new byte[1];
				packet[0] = FirmwareUpdateCommandOpcode.OPCODE_UPDATE_FIRMWARE_DATA;
				cancellationToken.ThrowIfCancellationRequested();
				await Adapter.CallToDeviceAsync(Session, GattUuids.FirmwareUpdateService, GattUuids.FirmwareUpdateCommand, packet, cancellationToken);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Reset firmware update.
		/// </summary>
		public async Task ResetFirmwareData()
		{
			byte[] packet = new byte[1];
			packet[0] = FirmwareUpdateCommandOpcode.OPCODE_RESET_FIRMWARE_DATA;
			// This uses the service's own token rather than a caller's, so cancelling an update
			// does not cancel the reset.
			await Adapter.CallToDeviceAsync(Session, GattUuids.FirmwareUpdateService, GattUuids.FirmwareUpdateCommand, packet, cancellationSourceForReset.Token);
		}

		/// <summary>
		/// Send response code to OPM device.
		/// </summary>
		/// <param name="firmwareInformation">Firmware information model object.</param>
		/// <param name="isNewVersionAvailable">Is new version available flag.</param>
		public async Task SendResponseCodeToPx1Async(FirmwareInformationModel firmwareInformation, bool isNewVersionAvailable)
		{
			const string nullEndString = "\0";

			string fieldToSendString;
			if (isNewVersionAvailable)
			{
				// Each version string ends with a NUL terminator.
				fieldToSendString = firmwareInformation.NewVersion + '\0' + firmwareInformation.DisplayVersion + '\0';
			}
			else
			{
				// When no update is available, two NULs are sent in place of the two version
				// strings.
				fieldToSendString = ('\0').ToString() + nullEndString;
			}

			byte[] fieldToSendArray = Encoding.UTF8.GetBytes(fieldToSendString);

			// The packet holds the string bytes plus BLE_HEADER_BYTES. Only two header bytes are
			// written, and the final byte stays zero.
			byte[] packet = new byte[fieldToSendArray.Length + BLE_HEADER_BYTES];

			// A packet that would not fit is never sent. Error code 255 is reported through the
			// session's firmware service instead.
			if (packet.Length >= effectiveMtu)
			{
				await Session.FirmwareUpdateService.SendErrorCodeToPx1Async(255);
			}
			else
			{
				packet[0] = FirmwareCheckForUpdateOpcode.OPCODE_RESPONSE_CODE;
				// This byte is 1 when a new version is available and 0 otherwise.
				packet[1] = Convert.ToByte(isNewVersionAvailable);
				Buffer.BlockCopy(fieldToSendArray, 0, packet, 2, fieldToSendArray.Length);
				await Adapter.CallToDeviceAsync(Session, GattUuids.FirmwareUpdateService, GattUuids.CheckForUpdateRequest, packet, cancellationSourceForReset.Token);
			}
		}

		public async Task SendErrorCodeToPx1Async(byte errorCode)
		{
			byte[] packet = new byte[1];
			packet[0] = errorCode;
			await Adapter.CallToDeviceAsync(Session, GattUuids.FirmwareUpdateService, GattUuids.UpdateErrorHandling, packet, cancellationSourceForReset.Token);
		}

		/// <summary>
		/// Raise check for update request notification.
		/// </summary>
		private void CheckForUpdateRequestCallback(object characteristic, byte[] value)
		{
			CheckForUpdateEventArgs e = null;

			// Invalid input is handed to HandleException, which does not rethrow for this
			// exception type.
			if ((characteristic != null) && (value != null) && (value.Length >= 1))
			{
				if (value[0] == 0x01)
				{
					e = new CheckForUpdateEventArgs()
					{
						FirmwareCheckForUpdateOpcode = 0x01
					};
				}
				else if (value[0] == 0x2)
				{
					e = new CheckForUpdateEventArgs()
					{
						FirmwareCheckForUpdateOpcode = 0x02
					};
				}

				// An unrecognised opcode still raises the event, with null event args.
				this.CheckForUpdateNotification?.Invoke(this, e);
			}
			else
			{
				HandleException(new CommunicationException());
			}
		}

		/// <summary>
		/// Raise firmware update command notification.
		/// </summary>
		private void FirmwareUpdateCommandCallback(object characteristic, byte[] value)
		{
			if ((characteristic != null) && (value != null) && (value.Length >= 1))
			{
				// Frames with any other first byte are dropped without raising an event.
				if (value[0] == 0x20)
				{
					byte requestCmdOpcode = 0x00;
					// Opcodes outside the listed set are reported as 0.
					if (value[1] == (byte)1 ||
						value[1] == (byte)2 ||
						value[1] == (byte)3 ||
						value[1] == (byte)4 ||
						value[1] == (byte)5 ||
						value[1] == (byte)32)
					{
						requestCmdOpcode = value[1];
					}

					byte responseStatus = 0x00;
					// Statuses other than 1 to 4 are reported as 0.
					if (value[2] == (byte)1 ||
						value[2] == (byte)2 ||
						value[2] == (byte)3 ||
						value[2] == (byte)4)
					{
						responseStatus = value[2];
					}

					FirmwareUpdateCommandEventArgs e = new FirmwareUpdateCommandEventArgs()
					{
						RequestCommandOpcode = requestCmdOpcode,
						ResponseStatus = responseStatus
					};

					this.FirmwareUpdateCommandNotification?.Invoke(this, e);
				}
			}
			else
			{
				HandleException(new CommunicationException());
			}
		}

		/// <summary>
		/// Raise firmware update state notification.
		/// </summary>
		private void FirmwareUpdateStateCallback(object characteristic, byte[] value)
		{
			if ((characteristic != null) && (value != null) && (value.Length >= 1))
			{
				byte state = 0x00;

				// States 1 to 9 pass through, and any other value is reported as 0.
				if (value[0] == 0x09 ||
					value[0] == 0x01 ||
					value[0] == 0x02 ||
					value[0] == 0x03 ||
					value[0] == 0x04 ||
					value[0] == 0x05 ||
					value[0] == 0x06 ||
					value[0] == 0x07 ||
					value[0] == 0x08)
				{
					state = value[0];
				}

				FirmwareUpdateStateEventArgs e = new FirmwareUpdateStateEventArgs()
				{
					FirmwareUpdateState = state
				};

				this.FirmwareUpdateStateNotification?.Invoke(this, e);
			}
			else
			{
				HandleException(new CommunicationException());
			}
		}

		/// <summary>
		/// Raise firmware update error handling notification.
		/// </summary>
		private void UpdateErrorHandlingCallback(object characteristic, byte[] value)
		{
			if ((characteristic != null) && (value != null) && (value.Length >= 1))
			{
				byte commandOpcode = 0x00;
				// Opcodes outside the listed set are reported as 0.
				if (value[0] == (byte)1 ||
					value[0] == (byte)2 ||
					value[0] == (byte)3 ||
					value[0] == (byte)4 ||
					value[0] == (byte)5 ||
					value[0] == (byte)32)
				{
					commandOpcode = value[0];
				}

				byte errorCode = 0x00;
				// Error codes outside the listed set are reported as 0.
				if (value[1] == (byte)0 ||
					value[1] == (byte)1 ||
					value[1] == (byte)2 ||
					value[1] == (byte)3 ||
					value[1] == (byte)4 ||
					value[1] == (byte)254 ||
					value[1] == (byte)101 ||
					value[1] == (byte)255 ||
					value[1] == (byte)102 ||
					value[1] == (byte)100)
				{
					errorCode = value[1];
				}

				FirmwareUpdateErrorEventArgs e = new FirmwareUpdateErrorEventArgs()
				{
					CommandOpcode = commandOpcode,
					ErrorCode = errorCode,
				};

				this.FirmwareUpdateErrorNotification?.Invoke(this, e);
			}
			else
			{
				HandleException(new CommunicationException());
			}
		}

	}
}
