/*
 * Hosts a device list and a measurements list, and rebuilds its title and toolbar as the view
 * model's connection state changes. The constructor subscribes to the view model's
 * PropertyChanged, and an IsConnected change is sent to the main thread to rebuild the toolbar. On
 * Android each context-menu entry becomes a secondary toolbar item, while other platforms get one
 * primary three-dot item bound to MoreOptionsMenuTapped. Each time the page appears it resets and
 * recenters the measurement selection, then restarts device scanning.
 */
using AppResources = Ralsanex.TestFlow.Plugin.Opm.Resources.Resources;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpmLaunchPage : ContentPage
    {
        private const string MEASUREMENTS_LIST_VIEW = "MeasurementsListView";
        private const string THREE_DOT_MENU = "ic_opm_three_dot.png";

        private readonly OpmLaunchPageViewModel opmLaunchPageViewModel;

        /// <summary>
        /// Holds the task of the latest scan; it is stored here but never awaited.
        /// </summary>
        private Task Initialization
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the task of the stop-scan call issued just before each new scan.
        /// </summary>
        private Task StopInitialization
        {
            get;
            set;
        }

        public OpmLaunchPage(OpmLaunchPageViewModel viewModel)
        {
            InitializeComponent();
            opmLaunchPageViewModel = viewModel;
            LaunchPage.Title = AppResources.Connect;
            BindingContext = viewModel;
            viewModel.PropertyChanged += OpmLaunchPageViewModel_PropertyChanged;
        }

        private void OpmLaunchPageViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(OpmLaunchPageViewModel.IsConnected))
            {
                // PropertyChanged may be raised off the UI thread, and title and toolbar changes
                // must run on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    RefreshContextMenuItems();
                });
            }
        }

        protected override void OnAppearing()
        {
            var measurementsListView = MeasurementPageView
                .FindByName<ListView>(MEASUREMENTS_LIST_VIEW);

            // While the measurements view is hidden, the selection is cleared so the scroll below
            // has no stale item to center on.
            if (!MeasurementPageView.IsVisible)
            {
                measurementsListView.SelectedItem = null;
            }

            measurementsListView
                .ScrollTo(measurementsListView.SelectedItem, 
                          ScrollToPosition.Center, 
                          true);

            measurementsListView.IsEnabled = true;

            StartScanningDevices();

            base.OnAppearing();
        }

        private void StartScanningDevices()
        {
            if (DeviceListView.IsVisible)
            {
                var viewmodel = (DeviceListViewModel) DeviceListView.BindingContext;
                // A new scan starts only when none is refreshing. The stop is issued before the
                // scan, but neither task is awaited, so the stop may not have finished when the
                // scan begins.
                if (!viewmodel.IsRefreshing)
                {
                    StopInitialization = viewmodel.StopScan(false);
                    Initialization = viewmodel?.Scan();
                }
            }
        }

        private void RefreshContextMenuItems()
        {
            // When disconnected, the title goes back to Connect and every toolbar item is removed.
            if (!opmLaunchPageViewModel.IsConnected)
            {
                LaunchPage.Title = AppResources.Connect;
                ToolbarItems.Clear();
                return;
            }

            LaunchPage.Title = AppResources.OpticalPowerExpert;
            var customMenuItems = opmLaunchPageViewModel.ContextMenuItems;
            if (customMenuItems == null)
                return;

            if (Device.RuntimePlatform == Device.Android)
            {
                // ToList copies the secondary items so removing them does not change the
                // collection being enumerated; primary items stay.
                foreach (var toolbarItem in ToolbarItems.Where(x => x.Order == ToolbarItemOrder.Secondary).ToList())
                {
                    ToolbarItems.Remove(toolbarItem);
                }

                foreach (var customMenuItem in customMenuItems)
                {
                    // Each dictionary key becomes the item's label and its value becomes the
                    // command.
                    var toolbarItem = new ToolbarItem { Text = customMenuItem.Key, Command = customMenuItem.Value, Order = ToolbarItemOrder.Secondary };
                    ToolbarItems.Add(toolbarItem);
                }
            }
            else
            {
                ToolbarItems.Clear();
                // Inserting at Count after Clear leaves this as the only toolbar item.
                ToolbarItems.Insert(ToolbarItems.Count, new ToolbarItem { Order = ToolbarItemOrder.Primary, Command = opmLaunchPageViewModel.MoreOptionsMenuTapped, Icon = THREE_DOT_MENU, Priority = 0 });
            }
        }
    }
}
