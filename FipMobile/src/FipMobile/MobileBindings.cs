/*
 * Registers the app's controls, view adapters, pages and location services with the given
 * container, and picks the disconnected view by the device's Android API level. Define takes only
 * the container and returns nothing, so the container can supply these types only after it has
 * run.
 */
using FFImageLoading.Forms.Platform;
using FipMobile.Services.GeoLocation;
using FipMobile.Ui.Controls;
using FipMobile.Ui.Controls.LiveVideo;
using FipMobile.Ui.Pages;
using FipMobile.UiNew.LiveVideo;
using FipMobile.UiNew.Pages;
using FipMobile.ViewModels.Ui;
using Ralsanex.Mvvm;

namespace FipMobile
{
    static class MobileBindings
    {
        public static void Define(IIoc container)
        {
            // FFImageLoading renderers must be initialized before views that use cached images are
            // built.
            CachedImageRenderer.Init(true);
            container.BindToSelfAsSingleton<ViewFactory>();
            container.BindToSelfAsSingleton<NavigationLayout>();
            container.BindToSelf<ProbeControlsView>();
            container.BindToSelf<ProbeControlsDownArrowView>();
            container.BindToSelf<ProbeControlsUpArrowView>();
            container.BindToSelf<BrightnessView>();
            // API level 29 and later use the single-probe disconnected view. Older levels get the
            // multi-probe one.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Q)
                container.BindAsSingleton<DisconnectedView, SingleProbeDisconnectedView>();
            else
                container.BindAsSingleton<DisconnectedView, MultiProbeDisconnectedView>();
            // The fiber live video view always maps to the single-fiber implementation, with no
            // platform check like the one for the disconnected view.
            container.BindAsSingleton<FiberLiveVideoView, SingleFiberLiveVideoView>();
            container.BindToSelf<SegmentedViewModelAdapter>();
            container.BindToSelfAsSingleton<MeasureView>();
            container.BindToSelfAsSingleton<ProbeView>();
            container.BindToSelf<LiveVideoFocusView>();
            container.BindToSelf<FocusView>();
            container.BindToSelf<BatteryLevelView>();
            container.BindToSelfAsSingleton<ConnectionInProgressView>();
            container.BindToSelf<TestInfoView>();
            container.BindToSelf<TestInfoViewContainer>();
            container.BindToSelfAsSingleton<CaptureInProgressView>();
            // GeoLocationService's constructor takes an identification repository and a tests
            // subject, so the container must be able to supply both before it can create the
            // service.
            container.BindToSelfAsSingleton<LocationService>();
            // A singleton, so only one poll loop and one token source exist app-wide.
            container.BindToSelfAsSingleton<GeoLocationService>();
            container.BindToSelf<TestConfigurationsPage>();
            container.BindToSelf<ResultPage>();
            container.BindToSelf<ModalIdentificationPage>();
        }
    }
}
