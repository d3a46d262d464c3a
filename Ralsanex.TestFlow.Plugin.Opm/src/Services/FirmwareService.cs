/*
 * Drives a device firmware update for the current session by reacting to device notifications and
 * message-hub events. Opening a session resets state and hooks the session's firmware
 * notifications. A check-for-update request gathers the device version and tags and asks the
 * download service for the latest version, whose result is reported back to the device. An
 * update-me request pauses the off-job download sequence, shows the warning popup and downloads
 * the file, after which device state notifications drive setup, transfer, validation and update.
 * Failures report an error code where it applies, reset the device's firmware data, hide the popup
 * and restart the download sequence; closing the session undoes subscriptions and state.
 */
using Easy.MessageHub;
using Ralsanex.Opm.BleDeviceApi;
using Ralsanex.Opm.Core.Model;
using Ralsanex.Opm.Core.ModelEnum;
using FirmwareCheckForUpdateOpcode = Ralsanex.Opm.Core.ModelEnum.FirmwareCheckForUpdateOpcode;
using FirmwareUpdateCommandResponseStatus = Ralsanex.Opm.Core.ModelEnum.FirmwareUpdateCommandResponseStatus;
using Ralsanex.TestFlow.Plugin.Opm.Events;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.TestFlow.Plugin.Opm.Services
{
    internal class FirmwareService : IFirmwareService
    {
        /// <summary>
        /// Passed to HandleFirmwareUpdateFailure for command rejections, error states and
        /// exceptions during update steps; it is forwarded to the device only if it equals one of
        /// the four download error codes checked there.
        /// </summary>
        private const byte FIRMWARE_UPDATE_FAILURE_CODE = 1;

        private readonly ApplicationStates appStates;
        private readonly IOffJobResultService offJobResultService;
        private readonly IOpmSessionManager sessionManager;
        private readonly IMessageHub messageHub;
        private readonly IFirmwareDownloadService firmwareDownloadService;
        /// <summary>
        /// Tokens of the per-session hub subscriptions, so ClearSubscriptions removes exactly
        /// those; the two lifecycle subscriptions made in the constructor are not stored here and
        /// stay for the service's lifetime.
        /// </summary>
        private readonly List<Guid> subscriptions = new List<Guid>();
        /// <summary>
        /// Created by SetupCancellationToken when an update-me request starts, and null before that
        /// and after teardown; the download and update steps read its Token, so they expect
        /// HandleUpdateMe to have created it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private FirmwareInformationModel firmwareInformation;
        /// <summary>
        /// Byte form of the last FirmwareUpdateState reported by or read from the device; reset to
        /// Idle on session open and close.
        /// </summary>
        private byte currentFirmwareState;

        /// <summary>
        /// Read on each use, so every handler acts on whatever session the manager holds at that
        /// moment.
        /// </summary>
        private IOpmSession Session => sessionManager.CurrentSession;

        public FirmwareService(ApplicationStates appStates, IMessageHub messageHub, IOpmSessionManager sessionManager, IOffJobResultService offJobResultService, IFirmwareDownloadService firmwareDownloadService)
        {
            this.appStates = appStates;
            this.offJobResultService = offJobResultService;
            this.sessionManager = sessionManager;
            this.messageHub = messageHub;
            this.firmwareDownloadService = firmwareDownloadService;
            // Only the session lifecycle is subscribed here; the download and version events are
            // subscribed per session in OnDeviceSessionOpened.
            this.messageHub.Subscribe<OpmDeviceSessionOpened>(OnDeviceSessionOpened);
            this.messageHub.Subscribe<OpmDeviceSessionClosed>(OnDeviceSessionClosed);
        }

        /// <summary>
        /// Cancelling fires the callback registered in SetupCancellationToken, which runs the
        /// failure path; with no update in progress the call does nothing.
        /// </summary>
        public void CancelFirmwareUpdate()
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Hub subscriptions are added even when no session is available, while device notification
        /// handlers are attached only when there is one.
        /// </summary>
        private void OnDeviceSessionOpened(OpmDeviceSessionOpened obj)
        {
            firmwareInformation = new FirmwareInformationModel();
            currentFirmwareState = (byte)FirmwareUpdateState.Idle;

            Subscribe<OnGetVersionInfoSuccess>(HandleGetVersionInfoSuccess);
            Subscribe<OnGetVersionInfoFailure>(HandleGetVersionInfoFailure);
            Subscribe<OnFileDownloadSuccess>(HandleFileDownloadSuccess);
            Subscribe<OnFileDownloadFailure>(HandleFileDownloadFailure);

            if (Session == null)
            {
                return;
            }

            Session.FirmwareUpdateService.CheckForUpdateNotification += HandleCheckForUpdateNotification;
            Session.FirmwareUpdateService.FirmwareUpdateCommandNotification += HandleFirmwareUpdateCommandNotification;
            Session.FirmwareUpdateService.FirmwareUpdateStateNotification += HandleFirmwareUpdateStateNotification;
            Session.FirmwareUpdateService.FirmwareUpdateErrorNotification += HandleFirmwareUpdateErrorNotification;
        }

        /// <summary>
        /// Registered on the token, so a cancellation ends the update through the normal failure
        /// path with the unknown download error code, which is also forwarded to the device.
        /// </summary>
        private void HandleFirmwareUpdateCancellation()
        {
            HandleFirmwareUpdateFailure((byte)FileDownloadErrorCode.UnknownError);
        }

        /// <summary>
        /// The token is torn down and state cleared before detaching; the handlers are removed from
        /// whichever session is current at this point.
        /// </summary>
        private void OnDeviceSessionClosed(OpmDeviceSessionClosed obj)
        {
            TeardownCancellationToken();
            firmwareInformation = null;
            currentFirmwareState = (byte)FirmwareUpdateState.Idle;
            ClearSubscriptions();

            if (Session == null)
            {
                return;
            }

            Session.FirmwareUpdateService.CheckForUpdateNotification -= HandleCheckForUpdateNotification;
            Session.FirmwareUpdateService.FirmwareUpdateCommandNotification -= HandleFirmwareUpdateCommandNotification;
            Session.FirmwareUpdateService.FirmwareUpdateStateNotification -= HandleFirmwareUpdateStateNotification;
            Session.FirmwareUpdateService.FirmwareUpdateErrorNotification -= HandleFirmwareUpdateErrorNotification;
        }

        private void HandleCheckForUpdateNotification(object sender, CheckForUpdateEventArgs checkForUpdateNotification)
        {
            if (checkForUpdateNotification == null)
            {
                return;
            }

            // Opcodes other than these two are ignored.
            switch (checkForUpdateNotification.FirmwareCheckForUpdateOpcode)
            {
                case (byte)FirmwareCheckForUpdateOpcode.CheckForUpdate:
                    HandleCheckForUpdate();
                    break;
                case (byte)FirmwareCheckForUpdateOpcode.UpdateMe:
                    HandleUpdateMe();
                    break;
            }
        }

        /// <summary>
        /// Being async void, exceptions from the awaited push cannot reach the event raiser, so
        /// they are caught here.
        /// </summary>
        private async void HandleFirmwareUpdateCommandNotification(object sender, FirmwareUpdateCommandEventArgs firmwareCommandNotification)
        {
            if (firmwareCommandNotification == null)
            {
                return;
            }

            try
            {
                switch (firmwareCommandNotification.ResponseStatus)
                {
                    case (byte)FirmwareUpdateCommandResponseStatus.Success:
                        switch (firmwareCommandNotification.RequestCommandOpcode)
                        {
                            case (byte)FirmwareUpdateCommand.StartTransfer:
                                {
                                    // Each acknowledged StartTransfer leads to another push of
                                    // firmware data, unless the last reported state is already
                                    // Transferred.
                                    if (currentFirmwareState != (byte)FirmwareUpdateState.Transferred)
                                    {
                                        await Session.FirmwareUpdateService.PushNewFirmwareData(cancellationTokenSource.Token);
                                    }
                                }
                                break;
                            case (byte)FirmwareUpdateCommand.AbortData:
                            case (byte)FirmwareUpdateCommand.UpdateData:
                            case (byte)FirmwareUpdateCommand.ValidatePackage:
                                break;
                        }
                        break;
                    // These three rejection statuses end the update with the fixed failure code;
                    // any other status is ignored.
                    case (byte)FirmwareUpdateCommandResponseStatus.WrongState:
                    case (byte)FirmwareUpdateCommandResponseStatus.WrongStateAbort:
                    case (byte)FirmwareUpdateCommandResponseStatus.InvalidParameter:
                        HandleFirmwareUpdateFailure(FIRMWARE_UPDATE_FAILURE_CODE);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        private async void HandleFirmwareUpdateStateNotification(object sender, FirmwareUpdateStateEventArgs firmwareStateNotification)
        {
            if (firmwareStateNotification == null)
            {
                return;
            }

            // Stored before acting, so the StartTransfer check in the command handler sees the
            // newest state.
            currentFirmwareState = firmwareStateNotification.FirmwareUpdateState;

            // A failed transfer, validation or update ends the update; a cancellation is handled
            // by the token's own callback.
            try
            {
                switch (firmwareStateNotification.FirmwareUpdateState)
                {
                    case (byte)FirmwareUpdateState.Error:
                        HandleFirmwareUpdateFailure(FIRMWARE_UPDATE_FAILURE_CODE);
                        break;
                    // The states form a chain: Initialized points the transfer at the downloaded
                    // file and pushes it, Transferred leads to validation, and Validated leads to
                    // the update itself.
                    case (byte)FirmwareUpdateState.Initialized:
                        Session.FirmwareUpdateService.SetupDataTransfer(firmwareDownloadService.FileNameWithPath);
                        await Session.FirmwareUpdateService.PushNewFirmwareData(cancellationTokenSource.Token);
                        break;
                    case (byte)FirmwareUpdateState.Transferred:
                        // Transfer bookkeeping is reset before the same file is validated.
                        Session.FirmwareUpdateService.ResetDataTransfer();
                        await Session.FirmwareUpdateService.ValidateFirmwareData(firmwareDownloadService.FileNameWithPath, cancellationTokenSource.Token);
                        break;
                    case (byte)FirmwareUpdateState.Validated:
                        await Session.FirmwareUpdateService.UpdateFirmwareData(cancellationTokenSource.Token);
                        break;
                    case (byte)FirmwareUpdateState.Idle:
                    case (byte)FirmwareUpdateState.Booting:
                        break;
                    default:
                        break;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                // Any exception other than a cancellation ends the update with the fixed failure
                // code.
                HandleFirmwareUpdateFailure(FIRMWARE_UPDATE_FAILURE_CODE);
            }
        }

        private static void HandleFirmwareUpdateErrorNotification(object sender, FirmwareUpdateErrorEventArgs firmwareUpdateError)
        {
            if (firmwareUpdateError == null)
            {
                return;
            }

            switch (firmwareUpdateError.ErrorCode)
            {
                case (byte)FirmwareUpdateError.NoError:
                case (byte)FirmwareUpdateError.DownloadingFile:
                case (byte)FirmwareUpdateError.CRCMissMatch:
                case (byte)FirmwareUpdateError.FileBiggerThanFreeSpace:
                case (byte)FirmwareUpdateError.Unknown:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Offline, it fails with the socket error code; empty tags or missing device information
        /// fail with the unknown code. Otherwise it fills the model and asks for the latest
        /// version, whose answer arrives later as OnGetVersionInfoSuccess or
        /// OnGetVersionInfoFailure.
        /// </summary>
        private async void HandleCheckForUpdate()
        {
            if (!EssentialServices.IsConnectedToInternet())
            {
                HandleFirmwareUpdateFailure((byte)FileDownloadErrorCode.SocketError);
                return;
            }

            string tags = await Session.FirmwareUpdateService.GetSoftwareTagsAsync();

            if (string.IsNullOrEmpty(tags) || Session.DeviceInformation == null)
            {
                HandleFirmwareUpdateFailure((byte)FileDownloadErrorCode.UnknownError);
                return;
            }
            else
            {
                firmwareInformation.CurrentVersion = Session.DeviceInformation.Software;
                firmwareInformation.SerialNumber = Session.DeviceInformation.Serial;
                firmwareInformation.Tags = tags;
                firmwareDownloadService.GetLatestFirmwareVersion(firmwareInformation);
            }
        }

        /// <summary>
        /// Runs on the thread pool so the caller is not blocked. Example: SocketError is sent to
        /// the device first, then firmware data and transfer are reset, the popup cleared, the
        /// token dropped and the download sequence restarted. Because one try wraps every step, an
        /// exception skips all later steps.
        /// </summary>
        private void HandleFirmwareUpdateFailure(byte errorCode)
        {
            Task.Run(new Func<Task>(async () =>
            {
                try
                {
                    if (errorCode == (byte)FileDownloadErrorCode.SocketError
                        || errorCode == (byte)FileDownloadErrorCode.FileSystemError
                        || errorCode == (byte)FileDownloadErrorCode.VersionRequestError
                        || errorCode == (byte)FileDownloadErrorCode.UnknownError
                        )
                    {
                        await Session.FirmwareUpdateService.SendErrorCodeToPx1Async(errorCode);
                    }

                    await Session.FirmwareUpdateService.ResetFirmwareData();
                    Session.FirmwareUpdateService.ResetDataTransfer();
                    appStates.CurrentPopupPage = ApplicationStates.PopupPage.None;

                    // Clearing the field here makes the next update-me request build a fresh
                    // source.
                    TeardownCancellationToken();
                    offJobResultService.StartDownloadSequence(null);
                }
                catch (Exception)
                {
                }
            }));
        }

        /// <summary>
        /// Order matters: the off-job download sequence is paused and the token exists before the
        /// download starts, since the download and every later step use that token.
        /// </summary>
        private void HandleUpdateMe()
        {
            if (!EssentialServices.IsConnectedToInternet())
            {
                HandleFirmwareUpdateFailure((byte)FileDownloadErrorCode.SocketError);
                return;
            }

            offJobResultService.StopDownloadSequence();
            SetupCancellationToken();
            appStates.CurrentPopupPage = ApplicationStates.PopupPage.FirmwareWarningPopup;
            firmwareDownloadService.DownloadFirmwareFile(cancellationTokenSource.Token);
        }

        private void SetupCancellationToken()
        {
            cancellationTokenSource = new CancellationTokenSource();
            // A freshly created source is not yet cancelled, so the registration always happens.
            if (!cancellationTokenSource.Token.IsCancellationRequested)
            {
                cancellationTokenSource.Token.Register(HandleFirmwareUpdateCancellation);
            }
        }

        private void TeardownCancellationToken()
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Runs after GetLatestFirmwareVersion succeeds. It copies the display and new version,
        /// then compares new with current ignoring case: "1.2.0" against "1.2.0" gives false and
        /// "1.3.0" gives true, and the flag goes to the device with the model.
        /// </summary>
        private async void HandleGetVersionInfoSuccess(OnGetVersionInfoSuccess obj)
        {
            try
            {
                if (firmwareInformation == null || firmwareDownloadService == null || firmwareDownloadService.ProductInformation == null || Session == null)
                {
                    return;
                }

                firmwareInformation.DisplayVersion = firmwareDownloadService.ProductInformation.DisplayVersion;
                firmwareInformation.NewVersion = firmwareDownloadService.ProductInformation.Version;
                // Zero from string.Compare means equal, so newVersionDiffer is true only when the
                // versions differ.
                bool newVersionDiffer = string.Compare(firmwareInformation.NewVersion, firmwareInformation.CurrentVersion, StringComparison.InvariantCultureIgnoreCase) != 0;
                await Session.FirmwareUpdateService.SendResponseCodeToPx1Async(firmwareInformation, newVersionDiffer);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The failure event's own error code goes to the failure path; a null event is ignored.
        /// </summary>
        private void HandleGetVersionInfoFailure(OnGetVersionInfoFailure obj)
        {
            try
            {
                if (obj == null)
                {
                    return;
                }

                HandleFirmwareUpdateFailure(obj.FileDownloadErrorCode);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A missing file name skips the step. Otherwise the device state is read; only if it is
        /// Idle is space reserved for the package.
        /// </summary>
        private async void HandleFileDownloadSuccess(OnFileDownloadSuccess obj)
        {
            try
            {
                if (string.IsNullOrEmpty(firmwareDownloadService.FileNameWithPath))
                {
                    return;
                }

                // Size in bytes of the file on disk: a 524288-byte file gives a packageSize of
                // 524288.
                var packageSize = (ulong)new System.IO.FileInfo(firmwareDownloadService.FileNameWithPath).Length;
                // The state read here replaces the stored state, so later checks compare against
                // it.
                currentFirmwareState = await Session.FirmwareUpdateService.GetFirmwareStateAsync(cancellationTokenSource.Token);
                if (currentFirmwareState == (byte)FirmwareUpdateState.Idle)
                {
                    await Session.FirmwareUpdateService.ReserveFirmwareSpaceAsync(packageSize, cancellationTokenSource.Token);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A null event still ends the update, using the unknown error code.
        /// </summary>
        private void HandleFileDownloadFailure(OnFileDownloadFailure obj)
        {
            if (obj == null)
            {
                HandleFirmwareUpdateFailure((byte)FileDownloadErrorCode.UnknownError);
            }
            else
            {
                HandleFirmwareUpdateFailure(obj.FileDownloadErrorCode);
            }
        }

        /// <summary>
        /// Records each token so the subscription can be removed when the session closes.
        /// </summary>
        private void Subscribe<T>(Action<T> action)
        {
            var subscriptionToken = messageHub.Subscribe<T>(action);
            subscriptions.Add(subscriptionToken);
        }

        /// <summary>
        /// The list is emptied after unsubscribing, so the next session starts with only its own
        /// tokens.
        /// </summary>
        private void ClearSubscriptions()
        {
            foreach (var subscription in subscriptions)
            {
                messageHub.Unsubscribe(subscription);
            }
            subscriptions.Clear();
        }
    }
}
