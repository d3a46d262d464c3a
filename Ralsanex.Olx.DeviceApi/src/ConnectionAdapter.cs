using System;
using System.Threading;
using System.Threading.Tasks;
using Easy.MessageHub;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Ralsanex.Olx.DeviceApi
{
	/// <summary>
	/// Class ConnectionAdapter.
	/// Implements the <see cref="IDisposable" />
	/// Implements the <see cref="IConnectionAdapter" />
	/// </summary>
	/// <seealso cref="IDisposable" />
	/// <seealso cref="IConnectionAdapter" />
	internal class ConnectionAdapter : IDisposable, IConnectionAdapter
	{
		private readonly IMessageHub _msgHub;
		private readonly IAdapter _adapter;

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionAdapter" /> class.
		/// </summary>
		public ConnectionAdapter(IMessageHub msgHub, IAdapter adapter)
		{
			_msgHub = msgHub;
			_adapter = adapter;
			_adapter.DeviceConnected += OnDeviceConnected;
			_adapter.DeviceConnectionLost += OnDeviceConnectionLost;
			_adapter.DeviceDisconnected += OnDeviceDisconnected;
		}

		private void OnDeviceDisconnected(object sender, DeviceEventArgs e)
		{
			if (OlxDeviceFactory.IsOlxDevice(e.Device))
			{
				_msgHub.Publish(new OlxBleDeviceDisconnected()
				{
					Device = e.Device,
				});
			}
		}

		private void OnDeviceConnectionLost(object sender, DeviceErrorEventArgs e)
		{
			if (OlxDeviceFactory.IsOlxDevice(e.Device))
			{
				_msgHub.Publish(new OlxBleDeviceConnectionLost()
				{
					Device = e.Device
				});
			}
		}

		private void OnDeviceConnected(object sender, DeviceEventArgs e)
		{
			if (OlxDeviceFactory.IsOlxDevice(e.Device))
			{ 
				_msgHub.Publish(new OlxBleDeviceConnected()
				{
					Device = e.Device
				});
			}
		}

		/// <summary>
		/// Connects the device asynchronous.
		/// </summary>
		/// <param name="deviceGuid">he device unique identifier.</param>
		/// <param name="cancellationToken">The cancellation token
		/// Use <see cref="System.Threading.CancellationTokenSource"/> to obtain <see cref="CancellationToken"/></param>
		public async Task<IDevice> ConnectDeviceAsync(Guid deviceGuid, CancellationToken cancellationToken = default(CancellationToken))
		{
			try
			{
				cancellationToken.ThrowIfCancellationRequested();
				// Parameters are passed to the platform library; cancellation applies to the whole
				// connect attempt.
				var connectParameters = new ConnectParameters(false, true);
				return await _adapter.ConnectToKnownDeviceAsync(deviceGuid, connectParameters, cancellationToken);
			}
			catch (DeviceConnectionException)
			{
				// A failed connect is published as connection lost with no device attached.
				_msgHub.Publish(new OlxBleDeviceConnectionLost());
				return null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public async Task DisconnectDeviceAsync(IDevice device)
		{
			try
			{
				await _adapter.DisconnectDeviceAsync(device);
			}
			catch (Exception ex)
			{
				// Only a plain Exception is rethrown; any derived exception type is taken as a
				// lost connection and published as a disconnect.
				if (!IsDeviceConnectionException(ex))
				{
					throw;
				}

				_msgHub.Publish(new OlxBleDeviceDisconnected()
				{
					Device = device
				});
			}
		}

		/// <summary>
		/// Determines whether the exception throwing is caused by device connection lost.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <returns><c>true</c> if it ifs a device connection exception, otherwise, <c>false</c>.</returns>
		private bool IsDeviceConnectionException(Exception exception)
		{
			return exception.GetType() != typeof(Exception);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		public void Dispose()
		{
			// Detaches from the adapter events so a disposed instance publishes nothing more.
			_adapter.DeviceConnected -= OnDeviceConnected;
			_adapter.DeviceConnectionLost -= OnDeviceConnectionLost;
			_adapter.DeviceDisconnected -= OnDeviceDisconnected;
		}
	}
}
