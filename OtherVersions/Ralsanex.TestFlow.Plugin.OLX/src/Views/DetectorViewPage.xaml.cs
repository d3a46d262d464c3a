using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using System.Threading.Tasks;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetectorViewPage : ContentPage
    {
        DetectorViewModel detectorVM;
        /// <summary>
        /// Stays null when the scan is not executable, so anything awaiting it must check for null.
        /// </summary>
        public Task Initialization { get; }
        public Task StopInitialization { get; }

        public DetectorViewPage(DetectorViewModel detectorViewModel)
        {
            InitializeComponent();
            this.BindingContext = detectorViewModel;
            detectorVM = detectorViewModel;

            if (Device.RuntimePlatform == "Android")
            {
                toolbarLayoutForAndroid.IsVisible = true;
                toolbarLayoutForiOS.IsVisible = false;
            }
            else
            {
                toolbarLayoutForAndroid.IsVisible = false;
                toolbarLayoutForiOS.IsVisible = true;
            }

            // wird ein evtl. vorhandener OLX-Kommunikationsthread beendet
            this.StopInitialization = detectorVM.StopScan();

            // die evtl. OLX-Clients aus der Client-Liste in der Main-Page entfernen
            // Wenn die Verbindung trotz verschwindender Main-Page bestehen bleiben soll,
            // dann muss die Verbindung und die OLX-Client-Liste woanders ausgelagert werden.
            detectorVM.DisposeViewModels(detectorVM.OlxDevices);
            // Disposed entries are removed so the list starts empty before the new scan fills it.
            detectorVM.OlxDevices.Clear();

            // Scan der OLX-Devices und Provider starten
            if (detectorVM.IsScanExecutable)
            {
                // Es wird ein Kommunikationsthread gestartet
                this.Initialization = detectorVM.Scan();
            }

        }

        void CancelRefreshing(object sender, EventArgs e)
        {
            // The list's own pull-to-refresh spinner is stopped at once; the header activity
            // indicator bound to IsRefreshing shows scan progress instead.
            ListView lv = sender as ListView;
            if (lv != null)
                lv.IsRefreshing = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            DetectorViewModel dvm = this.BindingContext as DetectorViewModel;
            if (dvm != null)
            {
                // Checked on every appearance, so the location warning updates when the user comes
                // back to the page.
                dvm.CheckLocationEnabled();
            }

        }
    }
}
