/*
 * Opens the device's map app at a coordinate on the main thread, with navigation mode None so only
 * the place is shown. If launching fails on Android, a map-app-not-available dialog is shown
 * through the injected dialog service; on other platforms the failure is swallowed.
 */
using System;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Xamarin.Forms;
using Ralsanex.TestFlowNG.ViewModels.Helper;
using Xamarin.Essentials;

namespace Ralsanex.TestFlowNGMobile.App.Services
{
    public class OpenMapService : IOpenMapService
    {
        private readonly TestFlowDialogService dialogService;

        public OpenMapService(TestFlowDialogService dialogService)
        {
            this.dialogService = dialogService;
        }

        public void OpenMapUrl(double latitude, double longitude)
        {
            Location location = new Location(latitude, longitude);
            MapLaunchOptions options = new MapLaunchOptions { NavigationMode = NavigationMode.None };
            
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Exceptions raised after the await are caught here, inside the main-thread
                    // delegate.
                    await Map.OpenAsync(location, options);
                }
                catch(Exception)
                {
                    if (Device.RuntimePlatform == Device.Android) // because iPhone validates deviceHasMaps() before
                        dialogService.ShowDialog(DialogMessage.MapApplicationNotAvailable);
                } 
            });
        }
    }
}
