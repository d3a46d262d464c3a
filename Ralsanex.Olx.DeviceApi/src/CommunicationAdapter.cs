using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Device;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Utils;

namespace Ralsanex.Olx.DeviceApi
{
	/// <summary>
	/// Class CommunicationAdapter.
	/// Implements the <see cref="ICommunicationAdapter" />
	/// </summary>
	/// <seealso cref="ICommunicationAdapter" />
	internal class CommunicationAdapter : ICommunicationAdapter
	{
		private readonly IMessageHub _hub;
		/// <summary>
		/// Cached service list of the connected device; cleared on disconnect or connection loss so
		/// the next access fetches it again.
		/// </summary>
		private IReadOnlyList<IService> services;
		private readonly BleCommandQueue bleCommandQueue;
		/// <summary>
		/// Allows one GATT operation at a time; each call takes it separately, so lookup and read
		/// are not held together as one step.
		/// </summary>
		private readonly SemaphoreSlim _gattLock = new SemaphoreSlim(1, 1);
		/// <summary>
		/// Initializes a new instance of the <see cref="CommunicationAdapter"/> class.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <param name="hub">The message hub.</param>
		public CommunicationAdapter(IAdapter adapter, IMessageHub hub)
		{
			adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
			adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;
			bleCommandQueue = new BleCommandQueue()
			{
				CommandQueue = new Queue<IBleCommand>(),
			};

			_hub = hub;
			// A simulator device is not the adapter's: its disconnect is published on the hub alone.
			hub.Subscribe<OlxBleDeviceDisconnected>(e => { services = null; bleCommandQueue.CancelPending(); });
		}

		protected virtual void Adapter_DeviceConnectionLost(object sender, DeviceErrorEventArgs e)
		{
			// Only instrument devices reset the cache and queue; other devices leave them alone.
			if (OlxDeviceFactory.IsOlxDevice(e.Device))
			{
				services = null;
				// Commands still waiting are cancelled so callers do not wait on a link that is
				// gone.
				bleCommandQueue.CancelPending();
			}
		}

		protected virtual void Adapter_DeviceDisconnected(object sender, DeviceEventArgs e)
		{
			if (OlxDeviceFactory.IsOlxDevice(e.Device))
			{
				services = null;
				bleCommandQueue.CancelPending();
			}
		}


		/// <summary>
		/// Gets the value as an asynchronous operation.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="svcId">The service identifier.</param>
		/// <param name="chrId">The chr identifier.</param>
		/// <returns>Task&lt;Byte[]&gt;.</returns>
		public virtual async Task<Byte[]> GetValueAsync(IOlxSession session, Guid svcId, Guid chrId)
		{
			return await GetValueInternalAsync(session, svcId, chrId);
		}

		private async Task<Byte[]> GetValueInternalAsync(IOlxSession session, Guid svcId, Guid chrId)
		{
			var characteristic = await GetCharacteristicAsync(session, svcId, chrId);

			// Checked before taking the lock so an unreadable characteristic fails without a BLE
			// round trip.
			if (!characteristic.CanRead)
			{
				throw new NotSupportedException($"Cannot read characteristic '{chrId}'");
			}

			var data = await CharacteristicReadAsync(characteristic);
			// A null read is treated as failure; an empty array is returned to the caller as is.
			if (data == null)
			{
				throw new ReadCharacteristicException(chrId);
			}

			return data;
		}

		private async Task<ICharacteristic> GetCharacteristicAsync(IOlxSession session, Guid svcId, Guid chrId)
		{
			if (session == null)
			{
				throw new CommunicationException("There is no current session.");
			}
			var device = session.BleDevice;

			if (device == null)
			{
				throw new CommunicationException("There is no current device.");
			}

			// The lock guards both the service cache and the queued BLE calls; it is released in
			// finally even when a lookup throws.
			await _gattLock.WaitAsync();
			try
			{
				// Services are fetched once per connection and reused for every later lookup.
				if (services == null)
				{
					services = await bleCommandQueue.EnqueueAsync(async () => await device.GetServicesAsync());
				}

				var service = services.FirstOrDefault(s => s.Id.Equals(svcId));
				if (service == null)
				{
					throw new NullReferenceException($"Service '{svcId}' is missing.");
				}

				var characteristic = await bleCommandQueue.EnqueueAsync(async () => await service.GetCharacteristicAsync(chrId));

				if (characteristic == null)
				{
					throw new NullReferenceException($"Characteristic '{chrId}' is missing.");
				}
				return characteristic;
			}
			finally
			{
				_gattLock.Release();
			}
		}

		private async Task<byte[]> CharacteristicReadAsync(ICharacteristic chr)
		{
			await _gattLock.WaitAsync();
			try
			{
				return await bleCommandQueue.EnqueueAsync(async () => await chr.ReadAsync());
			}
			finally
			{
				_gattLock.Release();
			}
		}

		/// <summary>
		/// Gets the value as string as an asynchronous operation.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="svcId">The service identifier.</param>
		/// <param name="chrId">The chr identifier.</param>
		/// <returns>Task&lt;System.String&gt;.</returns>
		public virtual async Task<string> GetValueAsStringAsync(IOlxSession session, Guid svcId, Guid chrId)
		{
			var data = await GetValueInternalAsync(session, svcId, chrId);
			return Encoding.UTF8.GetString(data);
		}

		/// <summary>
		/// Gets the value as int as an asynchronous operation.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="svcId">The service identifier.</param>
		/// <param name="chrId">The chr identifier.</param>
		/// <returns>Task&lt;System.Int32&gt;.</returns>
		public virtual async Task<int> GetValueAsIntAsync(IOlxSession session, Guid svcId, Guid chrId)
		{
			var data = await GetValueInternalAsync(session, svcId, chrId);
			// Needs at least four bytes and uses the platform byte order; shorter data throws.
			return BitConverter.ToInt32(data, 0);
		}

		/// <summary>
		/// Sets the value as an asynchronous operation.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="svcId">The service identifier.</param>
		/// <param name="chrId">The chr identifier.</param>
		/// <param name="value">The value.</param>
		/// <returns>Task.</returns>
		public virtual async Task SetValueAsync(IOlxSession session, Guid svcId, Guid chrId, byte value)
		{
			await SetValueInternalAsync(session, svcId, chrId, new[] { value });
		}

		private async Task SetValueInternalAsync(IOlxSession session, Guid svcId, Guid chrId, byte[] value)
		{
			var characteristic = await GetCharacteristicAsync(session, svcId, chrId);

			if (!characteristic.CanWrite)
			{
				throw new NotSupportedException($"Cannot write characteristic '{chrId}'");
			}

			var success = await CharacteristicWriteAsync(characteristic, value);
			if (!success)
			{
				throw new WriteCharacteristicException(chrId);
			}
		}

		private async Task<bool> CharacteristicWriteAsync(ICharacteristic chr, byte[] value)
		{
			await _gattLock.WaitAsync();
			try
			{
				return await bleCommandQueue.EnqueueAsync(async () => await chr.WriteAsync(value));
			}
			finally
			{
				_gattLock.Release();
			}
		}

		/// <summary>
		/// Sets the value as an asynchronous operation.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="svcId">The service identifier.</param>
		/// <param name="chrId">The chr identifier.</param>
		/// <param name="value">The value.</param>
		/// <returns>Task.</returns>
		public virtual async Task SetValueAsync(IOlxSession session, Guid svcId, Guid chrId, byte[] value)
		{
			await SetValueInternalAsync(session, svcId, chrId, value);
		}

		/// <summary>
		/// Sets the value as an asynchronous operation.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="svcId">The service identifier.</param>
		/// <param name="chrId">The chr identifier.</param>
		/// <param name="value">The value.</param>
		/// <returns>Task.</returns>
		public virtual async Task SetValueAsync(IOlxSession session, Guid svcId, Guid chrId, string value)
		{
			var data = Encoding.UTF8.GetBytes(value);
			await SetValueInternalAsync(session, svcId, chrId, data);
		}

		/// <summary>
		/// Starts the notify as an asynchronous operation.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="svcId">The service identifier.</param>
		/// <param name="chrId">The chr identifier.</param>
		/// <returns>Task.</returns>
		public virtual async Task StartNotifyAsync(IOlxSession session, Guid svcId, Guid chrId)
		{
			var characteristic = await GetCharacteristicAsync(session, svcId, chrId);

			if (!characteristic.CanUpdate)
			{
				throw new NotSupportedException($"Cannot notify characteristic '{chrId}'");
			}

			// Avoid a double registration of the value updated handler
			characteristic.ValueUpdated -= OnCharacteristicValueUpdated;
			characteristic.ValueUpdated += OnCharacteristicValueUpdated;
			// The handler is attached before updates start so no early notification is missed.
			await _gattLock.WaitAsync();
			try
			{
				await bleCommandQueue.EnqueueAsync(async () =>
				{
					await characteristic.StartUpdatesAsync();
					return true;
				});
			}
			finally
			{
				_gattLock.Release();
			}
		}

		private void OnCharacteristicValueUpdated(
			object sender,
			CharacteristicUpdatedEventArgs e)
		{
			_hub.Publish(new OlxCharacteristicNotified
			{
				CharacteristicId = e.Characteristic.Id,
				Data = e.Characteristic.Value,
			});
		}

		/// <summary>
		/// Stops the notify as an asynchronous operation.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="svcId">The service identifier.</param>
		/// <param name="chrId">The chr identifier.</param>
		/// <returns>Task.</returns>
		public virtual async Task StopNotifyAsync(IOlxSession session, Guid svcId, Guid chrId)
		{
			var characteristic = await GetCharacteristicAsync(session, svcId, chrId);

			// Detached before stopping, so values arriving while the stop is in flight are not
			// published.
			characteristic.ValueUpdated -= OnCharacteristicValueUpdated;
			await _gattLock.WaitAsync();
			try
			{
				await bleCommandQueue.EnqueueAsync(async () =>
				{
					await characteristic.StopUpdatesAsync();
					return true;
				});
			}
			finally
			{
				_gattLock.Release();
			}
		}

		/// <summary>
		/// Gets the bytes from device as an asynchronous operation.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="svc">The service.</param>
		/// <param name="cmdChr">The command characterRistic id.</param>
		/// <param name="lengthChr">The length.</param>
		/// <param name="dataChr">The data.</param>
		/// <param name="command">The command.</param>
		/// <param name="cancellationToken">The <see cref="CancellationToken"/> instance that the method will observe.</param>
		/// <returns>Task&lt;Byte[]&gt;.</returns>
		public virtual async Task<DeviceCommandResult> GetBytesFromDeviceAsync(IOlxSession session, Guid svc, Guid cmdChr, Guid lengthChr, Guid dataChr, byte command, CancellationToken cancellationToken)
		{
			return await GetBytesFromDeviceInternalAsync(session, svc, cmdChr, lengthChr, dataChr, new[] { command }, null, cancellationToken);
		}

		/// <summary>
		/// Gets the bytes from device as an asynchronous operation.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="svc">The service.</param>
		/// <param name="cmdChr">The command characterRistic id.</param>
		/// <param name="lengthChr">The length.</param>
		/// <param name="dataChr">The data.</param>
		/// <param name="command">The command.</param>
		/// <param name="progress">The progress.</param>
		/// <param name="cancellationToken">The <see cref="CancellationToken"/> instance that the method will observe.</param>
		/// <returns>Task&lt;Byte[]&gt;.</returns>
		public virtual async Task<DeviceCommandResult> GetBytesFromDeviceAsync(IOlxSession session, Guid svc, Guid cmdChr, Guid lengthChr, Guid dataChr, byte command, IProgress<DeviceCommandProgress> progress, CancellationToken cancellationToken)
		{
			return await GetBytesFromDeviceInternalAsync(session, svc, cmdChr, lengthChr, dataChr, new[] { command }, progress, cancellationToken);
		}

		/// <summary>
		/// Gets the bytes from device as an asynchronous operation.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="svc">The service.</param>
		/// <param name="cmdChr">The command characterRistic id.</param>
		/// <param name="lengthChr">The length.</param>
		/// <param name="dataChr">The data.</param>
		/// <param name="command">The command.</param>
		/// <param name="cancellationToken">The <see cref="CancellationToken"/> instance that the method will observe.</param>
		/// <returns>Task&lt;Byte[]&gt;.</returns>
		public virtual async Task<DeviceCommandResult> GetBytesFromDeviceAsync(IOlxSession session, Guid svc, Guid cmdChr, Guid lengthChr, Guid dataChr, byte[] command, CancellationToken cancellationToken)
		{
			return await GetBytesFromDeviceInternalAsync(session, svc, cmdChr, lengthChr, dataChr, command, null, cancellationToken);
		}

		/// <summary>
		/// Gets the bytes from device as an asynchronous operation.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="svc">The service.</param>
		/// <param name="cmdChr">The command characterRistic id.</param>
		/// <param name="lengthChr">The length.</param>
		/// <param name="dataChr">The data.</param>
		/// <param name="command">The command.</param>
		/// <param name="progress">The progress.</param>
		/// <param name="cancellationToken">The <see cref="CancellationToken"/> instance that the method will observe.</param>
		/// <returns>Task&lt;Byte[]&gt;.</returns>
		public virtual async Task<DeviceCommandResult> GetBytesFromDeviceAsync(IOlxSession session, Guid svc, Guid cmdChr, Guid lengthChr, Guid dataChr, byte[] command, IProgress<DeviceCommandProgress> progress, CancellationToken cancellationToken)
		{
			return await GetBytesFromDeviceInternalAsync(session, svc, cmdChr, lengthChr, dataChr, command, progress, cancellationToken);
		}

		private async Task<DeviceCommandResult> GetBytesFromDeviceInternalAsync(IOlxSession session, Guid svc, Guid cmdChr, Guid lengthChr, Guid dataChr, byte[] command, IProgress<DeviceCommandProgress> progress, CancellationToken cancellationToken)
		{
			var currentProgress = new DeviceCommandProgress();
			// An initial zero report is sent before any BLE traffic so callers can show the start.
			progress?.Report(currentProgress.Clone());
			cancellationToken.ThrowIfCancellationRequested();

			// Issue a command to the device to send data as notifications.
			await SetValueInternalAsync(session, svc, cmdChr, command);

			// Now read length
			DeviceCommandResult result;
			// The length characteristic holds a 4 byte length followed by one byte of schema
			// version, so fewer than 5 bytes is a read failure.
			var intBuffer = await GetValueInternalAsync(session, svc, lengthChr);
			if (intBuffer.Length < 5)
			{
				throw new ReadCharacteristicException(lengthChr);
			}

			var dataLength = BitConverter.ToInt32(intBuffer, 0);
			// Version of data schema
			var dataVersion = intBuffer[4];

			// Zero or negative length means no payload; the device error code is read instead.
			if (dataLength > 0)
			{
				using (var stream = new MemoryStream())
				{
					// Reads repeat until the stream holds at least dataLength bytes; the last
					// packet may carry more than needed and is kept whole.
					while (stream.Position < dataLength)
					{
						// Wait for data received
						cancellationToken.ThrowIfCancellationRequested();
						var bytes = await GetValueInternalAsync(session, svc, dataChr);

						// Nothing received
						if (bytes.Length == 0)
						{
							return new DeviceCommandResult(dataVersion, null, DataErrorCode.NullData);
						}

						stream.Write(bytes, 0, bytes.Length);
						if (stream.Length > 0)
						{
							// Position always equals Length after a write, so this reports 100
							// after every packet.
							currentProgress.Percentage = (int)(stream.Position * 100 / stream.Length);
						}
						else
						{
							currentProgress.Percentage = 100;
						}

						progress?.Report(currentProgress.Clone());
					}

					result = new DeviceCommandResult(dataVersion, stream.ToArray(), DataErrorCode.Success);
				}
			}
			else
			{
				cancellationToken.ThrowIfCancellationRequested();
				var errorCode = await GetCommandErrorCodeInternalAsync(session);
				result = new DeviceCommandResult(dataVersion, null, errorCode);
			}

			return result;
		}

		/// <summary>
		/// Sends the bytes to device as an asynchronous operation.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="svc">The service.</param>
		/// <param name="cmdChr">The command chr id.</param>
		/// <param name="lengthChr">The length chr id.</param>
		/// <param name="dataChr">The data chr id.</param>
		/// <param name="command">The command.</param>
		/// <param name="data">The data.</param>
		/// <param name="cancellationToken">The <see cref="CancellationToken"/> instance that the method will observe.</param>
		/// <returns>Task.</returns>
		public virtual async Task SendBytesToDeviceAsync(IOlxSession session, Guid svc, Guid cmdChr, Guid lengthChr, Guid dataChr, byte command, byte[] data, CancellationToken cancellationToken)
		{
			await SendBytesToDeviceInternal(session, svc, cmdChr, lengthChr, dataChr, command, data, 0, null, cancellationToken);
		}

		/// <summary>
		/// Sends the bytes to device as an asynchronous operation.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="svc">The service.</param>
		/// <param name="cmdChr">The command chr id.</param>
		/// <param name="lengthChr">The length chr id.</param>
		/// <param name="dataChr">The data chr id.</param>
		/// <param name="command">The command.</param>
		/// <param name="data">The data.</param>
		/// <param name="schemaVersion">The data schema version.</param>
		/// <param name="progress">The progress.</param>
		/// <param name="cancellationToken">The <see cref="CancellationToken"/> instance that the method will observe.</param>
		/// <returns>Task.</returns>
		public virtual async Task SendBytesToDeviceAsync(IOlxSession session, Guid svc, Guid cmdChr, Guid lengthChr, Guid dataChr, byte command, byte[] data, byte schemaVersion,
			IProgress<DeviceCommandProgress> progress, CancellationToken cancellationToken)
		{
			await SendBytesToDeviceInternal(session, svc, cmdChr, lengthChr, dataChr, command, data, schemaVersion, progress, cancellationToken);
		}

		/// <summary>
		/// Calls to device as an asynchronous operation.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="svc">The service.</param>
		/// <param name="cmdChr">The command chr id.</param>
		/// <param name="command">The command.</param>
		/// <param name="paramBytes">The parameter bytes.</param>
		/// <returns>Task.</returns>
		public virtual async Task CallToDeviceAsync(IOlxSession session, Guid svc, Guid cmdChr, byte command, byte[] paramBytes)
		{
			byte[] data;
			if (paramBytes == null || paramBytes.Length == 0)
			{
				data = new[] { command };
			}
			else
			{
				data = new byte[paramBytes.Length + 1];
				data[0] = command;
				Buffer.BlockCopy(paramBytes, 0, data, 1, paramBytes.Length);
			}

			await SetValueInternalAsync(session, svc, cmdChr, data);
		}

		/// <summary>
		/// Invoke the device to execute a command represented by a character id.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="svc">The service.</param>
		/// <param name="cmdCharacId">The command character id.</param>
		/// <param name="lengthCharacId">The length character id.</param>
		/// <param name="dataCharacId">The data character id.</param>
		/// <param name="command">The command character id.</param>
		/// <param name="inputData">The input data stream.</param>
		/// <param name="inputDataVersion">Version of the input data.</param>
		/// <param name="outputData">Output data stream.</param>
		/// <param name="uploadProgress">The upload progress.</param>
		/// <param name="downloadProgress">The download progress.</param>
		/// <param name="cancellationToken">The <see cref="CancellationToken"/> instance that the method will observe.</param>
		/// <returns>Task&lt;DeviceCommandResult&gt;.</returns>
		public virtual async Task<DeviceCommandResult> InvokeCommandAsync(IOlxSession session, Guid svc, Guid cmdCharacId, Guid lengthCharacId, Guid dataCharacId, byte command, Stream inputData, byte inputDataVersion, Stream outputData, IProgress<DeviceCommandProgress> uploadProgress, IProgress<DeviceCommandProgress> downloadProgress, CancellationToken cancellationToken)
		{
			var currentProgress = new DeviceCommandProgress()
			{
				StartTime = DateTime.UtcNow,
			};

			uploadProgress?.Report(currentProgress.Clone());
			downloadProgress?.Report(currentProgress.Clone());

			// Write input command & length
			var lengthBytes = new byte[5];
			// Four length bytes in platform order plus the schema version, the same layout that is
			// read back from the length characteristic.
			Buffer.BlockCopy(BitConverter.GetBytes(inputData.Length), 0, lengthBytes, 0, 4);
			lengthBytes[4] = inputDataVersion;
			var commandBytes = new byte[1 + lengthBytes.Length];
			commandBytes[0] = command;     // command
			Buffer.BlockCopy(lengthBytes, 0, commandBytes, 1, lengthBytes.Length);
			// The command goes first with the length appended, then the length alone is written to
			// its own characteristic; the device expects this order before data.
			await SetValueInternalAsync(session, svc, cmdCharacId, commandBytes);
			await SetValueInternalAsync(session, svc, lengthCharacId, lengthBytes);

			// Three bytes of each ATT packet are protocol header, so each data write carries at
			// most MTU minus 3 bytes; for MTU 23 that is 20 bytes.
			var packetSize = session.Mtu - 3;
			var packetData = new byte[packetSize];
			var finished = false;
			int nbBytesRead;

			// Wait for writing input data
			do
			{
				cancellationToken.ThrowIfCancellationRequested();
				int uploadPercentage;
				nbBytesRead = inputData.Read(packetData, 0, packetData.Length);
				if (nbBytesRead > 0)
				{
					var arg = packetData;
					if (nbBytesRead < packetData.Length)
					{
						// The last short chunk is trimmed so no stale bytes from the previous
						// packet are sent.
						Array.Resize(ref arg, nbBytesRead);
					}

					await SetValueInternalAsync(session, svc, dataCharacId, arg);
					// Without a seekable, non-empty stream the loop only ends on a read of zero
					// bytes, and progress stays at 0 until then.
					if (inputData.CanSeek && inputData.Length > 0)
					{
						uploadPercentage =
							(int)(inputData.Position * 100 / inputData.Length);
						finished = inputData.Position >= inputData.Length;
					}
					else
					{
						uploadPercentage = 0;
					}
				}
				else
				{
					finished = true;
					uploadPercentage = 100;
				}

				currentProgress.NumberOfBytes += nbBytesRead;
				// Progress is only reported when the percentage changes, which limits callbacks
				// for large uploads.
				if (uploadPercentage != currentProgress.Percentage)
				{
					currentProgress.Percentage = uploadPercentage;
					uploadProgress?.Report(currentProgress.Clone());
				}
			}
			while (!finished);

			DeviceCommandResult result;
			var dataIntBuffer = await GetValueInternalAsync(session, svc, lengthCharacId);
			if (dataIntBuffer.Length < 5)
			{
				throw new ReadCharacteristicException(lengthCharacId);
			}

			var dataLength = BitConverter.ToInt32(dataIntBuffer, 0);
			// Remote data schema version
			var dataVersion = dataIntBuffer[4];

			if (dataLength > 0)
			{
				nbBytesRead = 0;
				// Download progress starts fresh with its own start time and byte count.
				currentProgress = new DeviceCommandProgress()
				{
					StartTime = DateTime.UtcNow,
				};

				while (nbBytesRead < dataLength)
				{
					// Wait for data received
					cancellationToken.ThrowIfCancellationRequested();
					var buffer = await GetValueInternalAsync(session, svc, dataCharacId);

					// Nothing received
					if (buffer.Length == 0)
					{
						return new DeviceCommandResult(dataVersion, null, DataErrorCode.NullData);
					}

					outputData.Write(buffer, 0, buffer.Length);
					nbBytesRead += buffer.Length;
					// Integer percentage; for example 150 of 600 bytes gives 25.
					var percentage = nbBytesRead * 100 / dataLength;
					if (percentage != currentProgress.Percentage)
					{
						currentProgress.Percentage = percentage;
						currentProgress.NumberOfBytes = nbBytesRead;
						downloadProgress?.Report(currentProgress.Clone());
					}
				}

				// The payload went into outputData, so the result carries no data array.
				result = new DeviceCommandResult(dataVersion, null, DataErrorCode.Success);
			}
			else
			{
				// Retrieve operation error code
				cancellationToken.ThrowIfCancellationRequested();
				var errorCode = await GetCommandErrorCodeInternalAsync(session);
				result = new DeviceCommandResult(dataVersion, null, errorCode);
			}

			return result;
		}

		private async Task SendBytesToDeviceInternal(IOlxSession session, Guid svc, Guid cmdChr, Guid lengthChr, Guid dataChr, byte command, byte[] data, byte schemaVersion,
			IProgress<DeviceCommandProgress> progress, CancellationToken cancellationToken)
		{
			var currentProgress = new DeviceCommandProgress();
			progress?.Report(currentProgress.Clone());

			cancellationToken.ThrowIfCancellationRequested();

			// Prepare the command
			var lengthBytes = new byte[5];
			Buffer.BlockCopy(BitConverter.GetBytes(data.Length), 0, lengthBytes, 0, 4);
			lengthBytes[4] = schemaVersion;
			var commandBytes = new byte[1 + lengthBytes.Length];
			commandBytes[0] = command;     // command
			Buffer.BlockCopy(lengthBytes, 0, commandBytes, 1, lengthBytes.Length);

			// Make the device ready to receive data
			await SetValueInternalAsync(session, svc, cmdChr, commandBytes);

			// Write input length
			await SetValueInternalAsync(session, svc, lengthChr, lengthBytes);

			using (var stream = new MemoryStream(data))
			{
				// Do-while makes one write even for empty data, so the device always gets at least
				// one data packet.
				do
				{
					// Check whether request is cancelled
					cancellationToken.ThrowIfCancellationRequested();

					// Allocate the buffer
					var packetData = ((stream.Length - stream.Position) > (session.Mtu - 3))
						? new byte[session.Mtu - 3]
						: new byte[stream.Length - stream.Position];
					stream.Read(packetData, 0, packetData.Length);
					await SetValueInternalAsync(session, svc, dataChr, packetData);

					if (stream.Length > 0)
					{
						currentProgress.Percentage = (int)(stream.Position * 100 / stream.Length);
					}
					else
					{
						currentProgress.Percentage = 100;
					}

					progress?.Report(currentProgress.Clone());
				} while (stream.Position < stream.Length);
			}
		}

		private async Task<DataErrorCode> GetCommandErrorCodeInternalAsync(IOlxSession session)
		{
			// The error code is read from a fixed command service characteristic, not from the
			// service passed by the caller.
			var errorCode = (DataErrorCode)BitConverter.ToInt32(
				await GetValueInternalAsync(session, GattUuids.DeviceCommandService, GattUuids.CommandErrorCode), 0);
			return errorCode;
		}
	}
}
