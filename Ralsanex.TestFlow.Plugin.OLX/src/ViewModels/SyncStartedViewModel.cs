/*
 * Shows and closes the sync progress popup and the sync error popup in response to message hub
 * events. ShowSyncStartedPopup opens the progress popup, and progress events rewrite MessageText.
 * Completion, cancel, a sync error, a lost or disconnected BLE device, or Bluetooth turning off
 * close it; the last four also show the error popup. All popup navigation is queued on the main
 * thread, and syncErrorOccuredPopupOpen keeps the single error page from being pushed twice until
 * SyncErrorPopupClosed arrives.
 */
using Easy.MessageHub;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Ralsanex.TestFlow.Plugin.OLX.Views;
using Rg.Plugins.Popup.Services;
using System.Windows.Input;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class SyncStartedViewModel : BaseViewModel
    {
        private readonly IOffJobResultService offJobResultService;
        private readonly ITestFlowResultService testFlowResultService;
        private readonly IMessageHub messageHub;

        /// <summary>
        /// This is set when the popup is shown and cleared by a queued close. The BLE handlers act
        /// only while it is non-null.
        /// </summary>
        private SyncStartedPopup syncStartedPopup;

        /// <summary>
        /// A single error page is created in the constructor and pushed again each time an error is
        /// shown.
        /// </summary>
        private readonly SyncErrorPopupPage syncErrorPopup;

        public ICommand CancelCommand { get; }
        public string CancelText => Resources.Resources.Cancel;
        public string TitleText => Resources.Resources.SyncStartedTitle;
        public string MessageText { get => Get<string>(); set => Set(value); }

        private bool syncErrorOccuredPopupOpen = false;

        public SyncStartedViewModel(IOffJobResultService offJobResultService, ITestFlowResultService testFlowResultService, IMessageHub messageHub) : base(messageHub)
        {
            this.offJobResultService = offJobResultService;
            this.testFlowResultService = testFlowResultService;
            this.messageHub = messageHub;

            Subscribe<SyncUpdated>(OnSyncUpdated);
            Subscribe<SyncJobBeginning>(OnSyncJobBeginning);
            Subscribe<SyncJobProgression>(OnSyncJobProgression);
            Subscribe<SyncCompleted>(OnSyncCompleted);
            Subscribe<SyncErrorOccured>(ShowSyncErrorOccuredPopup);
            Subscribe<OlxBleDeviceEvent>(OnBleDeviceEvent);
            Subscribe<OlxBleStatusChanged>(OnBleStatusChanged);
            Subscribe<SyncErrorPopupClosed>(OnSyncErrorPopupClosed);

            CancelCommand = new Command(OnCancelCommand);
            this.syncErrorPopup = new SyncErrorPopupPage(this.messageHub);
        }

        public void ShowSyncStartedPopup()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Queued task from TestFlow can start when the result service is no longer connected.
                // Prevent the sync popup from showing in these cases
                if (offJobResultService.Session != null)
                {
                    MessageText = Resources.Resources.SyncJobStartedMessage;
                    // Each show creates a new popup instance, and the field is assigned before the
                    // push.
                    syncStartedPopup = new SyncStartedPopup();
                    await PopupNavigation.Instance.PushAsync(syncStartedPopup);
                }

            });
        }

        private void OnSyncUpdated(SyncUpdated syncUpdated)
        {
            // Fills the resource format with the synced count and then the total, e.g. 3 and 10 as
            // arguments 0 and 1.
            MessageText = string.Format(Resources.Resources.SyncTestsStartedMessage, syncUpdated.TestSyncedCount, syncUpdated.TotalUnsyncedTestsCount);
        }

        private void OnSyncJobBeginning(SyncJobBeginning obj)
        {
            MessageText = Resources.Resources.SyncJobStartedMessage;
        }

        private void OnSyncJobProgression(SyncJobProgression obj)
        {
            // For example, a Percentage of 42 appends " (42%)" to the started message.
            MessageText = Resources.Resources.SyncJobStartedMessage + " (" + obj.Percentage.ToString() + "%)";
        }

        private void OnCancelCommand(object obj)
        {
            MessageText = Resources.Resources.SyncJobStartedMessage;
            // Asks the result service to stop, then closes the popup without waiting for
            // SyncCompleted.
            testFlowResultService.Stop();
            CloseSyncStartedPopup();
        }

        private void OnSyncCompleted(SyncCompleted obj)
        {
            CloseSyncStartedPopup();
        }

        private void ShowSyncErrorOccuredPopup(SyncErrorOccured obj)
        {
            CloseSyncStartedPopup();
            ShowSyncErrorPopup();
        }

        private void OnBleDeviceEvent(OlxBleDeviceEvent bleDeviceEvent)
        {
            // Only connection-lost or disconnected events count here; any other BLE device event
            // is ignored.
            if (bleDeviceEvent is OlxBleDeviceConnectionLost || bleDeviceEvent is OlxBleDeviceDisconnected)
            {
                if (syncStartedPopup != null)
                {
                    CloseSyncStartedPopup();
                    ShowSyncErrorPopup();
                }
            }
        }

        private void OnBleStatusChanged(OlxBleStatusChanged bleStatusChanged)
        {
            if (bleStatusChanged.BleStatus == BleStatus.Off && syncStartedPopup != null)
            {
                CloseSyncStartedPopup();
                ShowSyncErrorPopup();
            }
        }

        private void OnSyncErrorPopupClosed(SyncErrorPopupClosed obj)
        {
            syncErrorOccuredPopupOpen = false;
        }

        private void CloseSyncStartedPopup()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // This runs on the main thread. Removal errors are swallowed and the field is
                // cleared anyway. When the popup stack is empty, nothing happens and the field
                // keeps its value.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    if (syncStartedPopup != null)
                    {
                        try
                        {
                            await PopupNavigation.Instance.RemovePageAsync(syncStartedPopup);
                        }
                        catch { }

                        syncStartedPopup = null;
                    }
                }

            });
        }

        private void ShowSyncErrorPopup()
        {
            if (!syncErrorOccuredPopupOpen)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PopupNavigation.Instance.PushAsync(syncErrorPopup);
                });
                // The flag is set right after the push is queued, before it runs, so a second call
                // in between does not queue another push. Only SyncErrorPopupClosed clears it.
                syncErrorOccuredPopupOpen = true;
            }
        }
    }
}
