/*
 * Drives the on-job sync dashboard from device connection and job selection events. Message hub
 * events update the placeholder image and the no-measurement text, open the confirmation popup
 * owned by SyncConfirmationViewModel, and rebuild the TestFlow context menu through
 * UpdateContextMenu. The sync command sends the user to the detector view when no device is
 * connected. Otherwise it runs StartSyncAsync while the button is disabled.
 */
using Easy.MessageHub;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Commands;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Ralsanex.TestFlowMobile.SDK;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class SyncOnJobViewModel : BaseViewModel
    {
        private const string ImageWhenDeviceConnected = "ic_emptymeasurements";
        private const string ImageWhenDeviceDisConnected = "OX1_Disconnected";

        private readonly ITestFlowResultService testFlowResultService;
        private readonly IDeviceService deviceService;
        private readonly ApplicationStates appStates;

        private readonly SyncConfirmationViewModel syncConfirmationViewModel;

        public IAsyncCommand SyncJobCommandAsync { get; }

        public string SyncText => Resources.Resources.Sync;
        public string NoMeasurementsAvailableText => Resources.Resources.NoMeasurement;

        /// <summary>
        /// This starts true and is false only while ShowSyncPopup awaits a sync.
        /// </summary>
        public bool IsSyncButtonEnabled { get => Get<bool>(); private set => Set(value); }
        public string SyncViewImage { get => Get<string>(); private set => Set(value); }
        public bool IsNoMeasurementTextVisible { get => Get<bool>(); private set => Set(value); }

        public SyncOnJobViewModel(ApplicationStates appStates, ITestFlowResultService testFlowResultService,
                IDeviceService deviceService, SyncConfirmationViewModel syncConfirmationViewModel,  IMessageHub messageHub)
            : base(messageHub)
        {
            this.testFlowResultService = testFlowResultService;
            this.deviceService = deviceService;
            this.appStates = appStates;
            this.syncConfirmationViewModel = syncConfirmationViewModel;

            this.SyncJobCommandAsync = new AsyncCommand(ShowSyncPopup);

            Subscribe<OlxDeviceSessionClosed>(OnDeviceSessionClosed);
            Subscribe<OlxDeviceConnectionCompleted>(OnDeviceConnectionCompleted);
            Subscribe<OnJobSelected>(OnJobSelected);

            IsSyncButtonEnabled = true;
            SetSyncViewImage();
        }
        /// <summary>
        ///  Sets the image for sync test requirements when status is disconnected or does not have measurements.
        /// </summary>
        private void SetSyncViewImage()
        {
            // When connected, the no-measurement text is shown with the connected image. When
            // disconnected, the text is hidden and the disconnected image is shown. The two
            // connection handlers below set the same pairs.
            if (deviceService.IsDeviceConnected)
            {
                SyncViewImage = ImageWhenDeviceConnected;
                IsNoMeasurementTextVisible = true;
                return;
            }

            SyncViewImage = ImageWhenDeviceDisConnected;
            IsNoMeasurementTextVisible = false;
        }

        /// <summary>
        /// Called when device session is closed in order to reset the SyncOnJobViewModel dashboard.
        /// </summary>
        private void OnDeviceSessionClosed(OlxDeviceSessionClosed obj)
        {
            // The disconnected state is set directly here, without consulting IsDeviceConnected.
            SyncViewImage = ImageWhenDeviceDisConnected;
            IsNoMeasurementTextVisible = false;

            UpdateContextMenu();
        }

        private async Task ShowSyncPopup(object arg)
        {
            if (!deviceService.IsDeviceConnected)
            {
                // Pushes DetectorView and returns without syncing.
                appStates.PushModalState(ApplicationStates.ModalPage.DetectorView);
                return;
            }
            // The button stays disabled for the whole sync so a second tap cannot start a parallel
            // run. The button is re-enabled even if StartSyncAsync throws.
            IsSyncButtonEnabled = false;
            try
            {
                await syncConfirmationViewModel.StartSyncAsync();
            }
            finally
            {
                IsSyncButtonEnabled = true;
            }
        }

        private void OnDeviceConnectionCompleted(OlxDeviceConnectionCompleted obj)
        {
            // A failed connection changes nothing, not even the context menu.
            if (!obj.Connected)
            {
                return;
            }
            SyncViewImage = ImageWhenDeviceConnected;
            IsNoMeasurementTextVisible = true;

            // The confirmation popup opens automatically only in Onjob mode. In other modes, only
            // the image, the text and the menu are updated.
            if (appStates.AppMode == ApplicationStates.ApplicationMode.Onjob)
            {
                syncConfirmationViewModel.ShowSyncConfirmationPopup();
            }

            UpdateContextMenu();
        }

        /// <summary>
        /// This is an async void handler, so the hub does not wait for it to finish.
        /// </summary>
        private async void OnJobSelected(OnJobSelected obj)
        {
            if (deviceService.IsDeviceConnected)
            {
                // Polls every 200 ms until no popup is open, so the confirmation does not open on
                // top of another popup. The context menu is updated only after this wait.
                while (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await Task.Delay(200);
                }
                syncConfirmationViewModel.ShowSyncConfirmationPopup();
            }

            UpdateContextMenu();
        }

        /// <summary>
        /// Returns early when the current test has no TestInfo or handle. The PDF report entry is
        /// added on every call. When connected, the sync, settings and disconnect entries are added
        /// and the connect entry is removed; when disconnected, the reverse happens. Commands are
        /// resolved from Factory.IocInstance on each call.
        /// </summary>
        public void UpdateContextMenu()
        {
            if (testFlowResultService.CurrentTest.TestInfo == null || testFlowResultService.CurrentTest.TestFlowTestHandle == null)
            {
                return;
            }

            ITestFlowTestHandle testFlowTestHandle = testFlowResultService.CurrentTest.TestFlowTestHandle;
            testFlowTestHandle.AddContextMenuCommand(Resources.Resources.PdfReport, Factory.IocInstance.Get<NavigateToPDFReportCommand>());
            if (deviceService.IsDeviceConnected)
            {
                //OX1 connected
                testFlowTestHandle.RemoveContextMenuCommand(Factory.IocInstance.Get<ConnectToOX1Command>());
                testFlowTestHandle.AddContextMenuCommand(Resources.Resources.Sync, Factory.IocInstance.Get<SendJobCommand>());
                testFlowTestHandle.AddContextMenuCommand(Resources.Resources.OX1Setting, Factory.IocInstance.Get<NavigateToSettingsPageCommand>());
                testFlowTestHandle.AddContextMenuCommand(Resources.Resources.DisconnectFromOX1, Factory.IocInstance.Get<DisconnectOX1Command>());
            }
            else
            {
                //OX1 disconnect
                testFlowTestHandle.AddContextMenuCommand(Resources.Resources.ConnecttoOX1, Factory.IocInstance.Get<ConnectToOX1Command>());
                testFlowTestHandle.RemoveContextMenuCommand(Factory.IocInstance.Get<SendJobCommand>());
                testFlowTestHandle.RemoveContextMenuCommand(Factory.IocInstance.Get<NavigateToSettingsPageCommand>());
                testFlowTestHandle.RemoveContextMenuCommand(Factory.IocInstance.Get<DisconnectOX1Command>());
            }
        }
    }
}
