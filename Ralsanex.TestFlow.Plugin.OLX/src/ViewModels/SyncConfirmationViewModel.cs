/*
 * Asks the user, through a popup, to confirm syncing the current session's results, and starts the
 * sync when they agree. ShowSyncConfirmationPopup fills the message with the session's device
 * serial and pushes the popup on the main thread. The Sync command closes the popup, shows the
 * sync-started popup and then awaits the result service's sync. The No command only closes the
 * popup. Message hub events for a lost or disconnected BLE device, or a BLE status of Linked, also
 * close it. The syncConfirmationPopup field is shared by the show and close paths, and the close
 * path resets it to null.
 */
using System;
using Easy.MessageHub;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Commands;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Ralsanex.TestFlow.Plugin.OLX.Views;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class SyncConfirmationViewModel : BaseViewModel
    {
        private readonly IOffJobResultService offJobResultService;
        private readonly ITestFlowResultService testFlowResultService;
        /// <summary>
        /// Popup currently on screen, or null when none is shown, in which case
        /// CloseConfirmationPopup does nothing.
        /// </summary>
        private SyncConfirmationPopup syncConfirmationPopup;
        private readonly SyncStartedViewModel syncStartedViewModel;

        public string SyncText => Resources.Resources.Sync;

        public string NoText => Resources.Resources.No;

        public string TitleText => Resources.Resources.SyncConfirmationTitle;

        public ICommand SyncJobCommand { get; }

        public ICommand NoButtonCommand { get; }

        public string MessageText
        {
            get => Get<string>();
            set => Set(value);
        }

        public SyncConfirmationViewModel(IOffJobResultService offJobResultService, IMessageHub messageHub, ITestFlowResultService testFlowResultService, SyncStartedViewModel syncStartedViewModel) : base(messageHub)
        {
            this.offJobResultService = offJobResultService;
            this.testFlowResultService = testFlowResultService;
            this.syncStartedViewModel = syncStartedViewModel;

            SyncJobCommand = new AsyncCommand(ShowSyncStartedPopupAsync);
            NoButtonCommand = new Command(NoButtonClickedCommand);

            // Device events arrive through the message hub, so the popup can be dismissed while it
            // is open without any user input.
            Subscribe<OlxBleDeviceEvent>(OnBleDeviceEvent);
            Subscribe<OlxBleStatusChanged>(OnBleStatusChanged);

        }

        public void ShowSyncConfirmationPopup()
        {
            // Popup navigation touches the UI, so the work is queued on the main thread. When
            // there is no session, no popup is pushed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (offJobResultService.Session != null)
                {
                    MessageText = string.Format(Resources.Resources.SyncConfirmationMessage, offJobResultService.Session.DeviceInformation.Serial);

                    syncConfirmationPopup = new SyncConfirmationPopup(this);
                    await PopupNavigation.Instance.PushAsync(syncConfirmationPopup, true);
                }
            });
        }

        private void NoButtonClickedCommand()
        {
            CloseConfirmationPopup();
        }

        private async Task ShowSyncStartedPopupAsync()
        {
            // CloseConfirmationPopup only queues the removal on the main thread, so StartSyncAsync
            // can begin before the popup is actually gone.
            CloseConfirmationPopup();
            await StartSyncAsync();
        }

        /// <summary>
        /// Public, so callers can start a sync without going through the confirmation popup. The
        /// sync-started popup is requested before the service sync is awaited.
        /// </summary>
        public async Task StartSyncAsync()
        {
            syncStartedViewModel.ShowSyncStartedPopup();
            await testFlowResultService.StartSyncAsync();
        }

        private void OnBleDeviceEvent(OlxBleDeviceEvent bleDeviceEvent)
        {
            // Any other device event type leaves the popup open.
            if (bleDeviceEvent is OlxBleDeviceConnectionLost || bleDeviceEvent is OlxBleDeviceDisconnected)
            {
                CloseConfirmationPopup();
            }
        }

        private void OnBleStatusChanged(OlxBleStatusChanged bleStatusChanged)
        {
            if (bleStatusChanged.BleStatus == BleStatus.Linked)
            {
                CloseConfirmationPopup();
            }
        }

        private void CloseConfirmationPopup()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Both checks must pass. Once the field has been cleared, repeated close requests
                // do nothing.
                if (PopupNavigation.Instance.PopupStack.Count > 0 && syncConfirmationPopup != null)
                {
                    try
                    {
                        // Any exception from the removal is swallowed, and the field is still
                        // cleared afterwards.
                        await PopupNavigation.Instance.RemovePageAsync(syncConfirmationPopup, true);
                    }
                    catch { }

                    syncConfirmationPopup = null;
                }
            });
        }
    }
}
