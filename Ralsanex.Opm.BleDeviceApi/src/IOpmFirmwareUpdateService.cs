/*
 * Handles a device firmware update over BLE: it reports device notifications through four events,
 * and its notify callbacks can be registered and unregistered. Its methods answer update checks,
 * send error codes, and move a firmware file through reserving space, pushing data, validating,
 * updating and resetting. It also reads software tags and the firmware state, and it is
 * disposable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ralsanex.Opm.Core.Model;

namespace Ralsanex.Opm.BleDeviceApi
{
    public interface IOpmFirmwareUpdateService : IDisposable
    {
        event EventHandler<CheckForUpdateEventArgs> CheckForUpdateNotification;
        event EventHandler<FirmwareUpdateCommandEventArgs> FirmwareUpdateCommandNotification;
        event EventHandler<FirmwareUpdateStateEventArgs> FirmwareUpdateStateNotification;
        event EventHandler<FirmwareUpdateErrorEventArgs> FirmwareUpdateErrorNotification;

        Task RegisterNotifyCallbackAsync();
        Task UnregisterNotifyCallbackAsync();

        /// <summary>
        /// Sends the firmware information together with the flag saying whether a new version is
        /// available.
        /// </summary>
        Task SendResponseCodeToPx1Async(FirmwareInformationModel firmwareInformation, bool isNewVersionAvailable);
        Task SendErrorCodeToPx1Async(byte errorCode);
        /// <summary>
        /// fileSize is an unsigned 64-bit value, so it cannot be negative.
        /// </summary>
        Task ReserveFirmwareSpaceAsync(ulong fileSize, CancellationToken token);
        Task PushNewFirmwareData(CancellationToken token);
        /// <summary>
        /// Takes a file name, whereas SetupDataTransfer takes a full path.
        /// </summary>
        Task ValidateFirmwareData(string fileName, CancellationToken token);
        Task UpdateFirmwareData(CancellationToken token);
        /// <summary>
        /// Unlike the other firmware steps, takes no cancellation token.
        /// </summary>
        Task ResetFirmwareData();
        Task<string> GetSoftwareTagsAsync();
        /// <summary>
        /// Returns the state as a raw byte.
        /// </summary>
        Task<byte> GetFirmwareStateAsync(CancellationToken cancellationToken);
        void SetupDataTransfer(string fileNameWithPath);
        void ResetDataTransfer();
    }
}
