/*
 * Shows the first probe in the detected-probe list with a button that connects to it, or a
 * no-probe text when the list is empty. The view refreshes itself on the main thread each time the
 * list selection reports a new update count. Connecting selects index zero before it runs the view
 * model's connect command.
 */
using System.ComponentModel;
using System.Linq;
using FipMobile.Ui;
using Ralsanex.Fip.Models.Fip;
using Ralsanex.Fip.Resources.Properties.Fip;
using Ralsanex.Fip.ViewModels.ViewModels.Connection;
using Xamarin.Forms;
using Texts = Ralsanex.Fip.Resources.Properties.Fip.Resources;

namespace FipMobile.UiNew.Pages
{
    /// <summary>
    /// The probe connected to the device, with a button to connect to it; one probe at a time can
    /// be plugged in.
    /// </summary>
    class SingleProbeDisconnectedView : DisconnectedView
    {
        private readonly Label _probeName;
        private readonly Label _probeSerialNumber;
        private readonly Button _connectButton;

        public SingleProbeDisconnectedView(DisconnectedViewModel viewModel)
            : base(viewModel)
        {
            var header = new Label
            {
                Text = FipResources.Get("ProbeAvailables"),
                TextColor = Styles.DORLEREXLightBlue,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Center
            };
            _probeName = new Label { TextColor = Styles.DORLEREXLightBlue, HorizontalOptions = LayoutOptions.Center };
            _probeSerialNumber = new Label { TextColor = Styles.DarkColor, HorizontalOptions = LayoutOptions.Center };
            _connectButton = new Button { Text = Texts.Connect, HorizontalOptions = LayoutOptions.Center };
            _connectButton.Clicked += (sender, args) => Connect();

            Content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { header, _probeName, _probeSerialNumber, _connectButton }
            };

            // Subscribes first and then runs Refresh once, so the labels start from the list as it
            // is now and follow its later updates.
            ViewModel.FipsListSelection.PropertyChanged += FipsListOnPropertyChanged;
            Refresh();
        }

        private void FipsListOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only update-count changes lead to a refresh, which is posted to the main thread
            // because it sets label text and button visibility.
            if (e.PropertyName == ListSelectionViewModel.PropertyUpdateCount)
                Device.BeginInvokeOnMainThread(Refresh);
        }

        private void Refresh()
        {
            var probe = ViewModel.FipsListSelection.List.FirstOrDefault();
            _probeName.Text = probe != null ? probe.Name : Texts.NoProbeDetected;
            _probeSerialNumber.Text = probe?.SerialNumber;
            _connectButton.IsVisible = probe != null;
        }

        private void Connect()
        {
            // An empty list leaves nothing to select, so the tap does nothing. Otherwise the first
            // probe, which is the one shown, is selected before the command runs, because the
            // command connects the selected probe.
            if (ViewModel.FipsListSelection.List.Count == 0)
                return;

            ViewModel.FipsListSelection.SelectedIndex = 0;
            ViewModel.ConnectSelectedFipCommand.Execute(null);
        }
    }
}
