/*
 * Hosts a detector view model as the page's binding context and shows the toolbar layout for the
 * current platform. On construction it starts a scan stop and, if allowed, a scan, exposing both
 * tasks as properties. Each time the page appears it asks the view model to check location.
 */
using System;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetectorViewPage : ContentPage
    {
        private DetectorViewModel detectorVM;

        /// <summary>
        /// Stays null when IsScanExecutable was false at construction.
        /// </summary>
        public System.Threading.Tasks.Task Initialization { get; }
        public System.Threading.Tasks.Task StopInitialization { get; }

        public DetectorViewPage(DetectorViewModel detectorViewModel)
        {
            InitializeComponent();
            this.BindingContext = detectorViewModel;
            this.detectorVM = detectorViewModel;

            if (Device.RuntimePlatform == "Android")
            {
                this.toolbarLayoutForAndroid.IsVisible = true;
                this.toolbarLayoutForiOS.IsVisible = false;
            }
            else
            {
                this.toolbarLayoutForAndroid.IsVisible = false;
                this.toolbarLayoutForiOS.IsVisible = true;
            }

            // Neither task is awaited here, so callers needing completion must await these
            // properties.
            StopInitialization = detectorVM.StopScan();
            if (detectorVM.IsScanExecutable)
                Initialization = detectorVM.Scan();
        }
       

        /// <summary>
        /// Clears the refresh spinner at once for ListView senders; any other sender is ignored.
        /// </summary>
        private void CancelRefreshing(object sender, EventArgs e)
        {
            if (sender is ListView listView)
            {
                listView.IsRefreshing = false;
            }
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // If the binding context is no longer a DetectorViewModel, the cast yields null and
            // the check is skipped.
            var viewModel = BindingContext as DetectorViewModel; 
            viewModel?.CheckLocationEnabled(); 
        }
    }
}
