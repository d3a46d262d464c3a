/*
 * Reads six identity strings (manufacturer, model, serial, hardware, firmware, software) from the
 * device's information service and copies each one that differs into the session's
 * DeviceInformation record. The same record also gets a last-connection timestamp and can be saved
 * to or removed from the devices repository. GetDeviceInformationAsync reads from the device, and
 * the cache methods persist whatever the session holds at the time they are called.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.Opm.Core;

namespace Ralsanex.Opm.BleDeviceApi
{
	/// <summary>
	/// OPM device information service.
	/// </summary>
	public sealed class OpmDeviceInformationService : OpmDeviceServiceBase, IOpmDeviceInformationService
	{
		private readonly IDevicesRepository devicesRepo;

		/// <summary>
		/// Initializes new instance of OPM device information service.
		/// </summary>
		/// <param name="msgHub">Message hub for system notifications.</param>
		/// <param name="session">OPM session information.</param>
		/// <param name="adapter">OPM device adapter service interface.</param>
		/// <param name="devicesRepo">Device info cache interface.</param>
		public OpmDeviceInformationService(IMessageHub msgHub, IOpmSession session, ICommunicationAdapter adapter, IDevicesRepository devicesRepo)
			: base(GattUuids.DeviceInformationService, msgHub, session, adapter)
		{
			this.devicesRepo = devicesRepo;
		}

		/// <summary>
		/// Get OPM device and update current session.
		/// </summary>
		/// <param name="cancellationToken">Token for operation cancellation.</param>
		public async Task GetDeviceInformationAsync(CancellationToken cancellationToken)
		{
			// A failure stops the remaining reads, but fields already assigned keep their new
			// values. The base HandleException rethrows only OperationCanceledException, so other
			// errors are dropped and the method completes normally.
			try
			{
				var value = await GetValueAsStringAsync(GattUuids.ManufacturerName, cancellationToken);
				// CompareOrdinal does an exact character comparison, so the field is written only
				// on a real change. For example, "1.2" against "1.2" gives 0 and nothing is
				// written, while a null read against "1.2" is nonzero and the field becomes null.
				if (string.CompareOrdinal(value, Session.DeviceInformation.Manufacturer) != 0)
				{
					Session.DeviceInformation.Manufacturer = value;
				}

				value = await GetValueAsStringAsync(GattUuids.ModelNumber, cancellationToken);
				if (string.CompareOrdinal(value, Session.DeviceInformation.Model) != 0)
				{
					Session.DeviceInformation.Model = value;
				}

				value = await GetValueAsStringAsync(GattUuids.SerialNumber, cancellationToken);
				if (string.CompareOrdinal(value, Session.DeviceInformation.Serial) != 0)
				{
					Session.DeviceInformation.Serial = value;
				}

				value = await GetValueAsStringAsync(GattUuids.HardwareRevision, cancellationToken);
				if (string.CompareOrdinal(value, Session.DeviceInformation.Hardware) != 0)
				{
					Session.DeviceInformation.Hardware = value;
				}

				value = await GetValueAsStringAsync(GattUuids.FirmwareRevision, cancellationToken);
				if (string.CompareOrdinal(value, Session.DeviceInformation.Firmware) != 0)
				{
					Session.DeviceInformation.Firmware = value;
				}

				value = await GetValueAsStringAsync(GattUuids.SoftwareRevision, cancellationToken);
				if (string.CompareOrdinal(value, Session.DeviceInformation.Software) != 0)
				{
					Session.DeviceInformation.Software = value;
				}
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
		}

		public void SetLastTimeConnection(DateTime dateTime)
		{
			// Only the in-memory session changes here; StoreDeviceInfoToCacheAsync must be called
			// to persist it.
			Session.DeviceInformation.LastConnectionTimestamp = dateTime;
		}

		public async Task StoreDeviceInfoToCacheAsync()
		{
			await devicesRepo.SaveAsync(Session.DeviceInformation);
		}

		public async Task DeleteDeviceInfoFromCacheAsync()
		{
			// The record is removed by its Uuid alone, so other fields do not affect which entry
			// is deleted.
			await devicesRepo.DeleteByUuidAsync(Session.DeviceInformation.Uuid);
		}

		private async Task<string> GetValueAsStringAsync(Guid chId, CancellationToken cancellationToken)
		{
			return await Adapter.GetValueAsStringAsync(Session, GattUuids.DeviceInformationService, chId);
		}
	}
}
