/*
 * Binds the page to a detector view model taken from the IoC container, and keeps the passed-in
 * home page view model as the source of menu commands. The toolbar is rebuilt each time the page
 * appears and each time the detector's IsConnected changes. When the detector is disconnected or
 * the home view model is null, the toolbar is emptied. On Android each context menu entry becomes
 * a secondary toolbar item; on other platforms a single three-dot icon runs the more-options
 * command.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        private const string measurementsListView = "MeasurementsListView";
        private const string ThreeDotMenu = "ThreeDot.png";
        private HomePageViewModel viewModel;
        /// <summary>
        /// The detector view model drives binding and connection state, while viewModel only
        /// supplies ContextMenuItems and MoreOptionsMenuTapped.
        /// </summary>
        private DetectorViewModel detectorViewModel;

        public static readonly string PropertyContextMenuItems = "ContextMenuItems";

        public HomePage(HomePageViewModel viewModel)
        {
            InitializeComponent();

            ListPage.Title = global::Ralsanex.TestFlow.Plugin.OLX.Resources.Resources.OpticalExplorer;

            this.viewModel = viewModel;
            this.detectorViewModel = Factory.IocInstance.Get<DetectorViewModel>();
            BindingContext = this.detectorViewModel;

            this.detectorViewModel.PropertyChanged += DetectorViewModel_PropertyChanged;
        }

        private void DetectorViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(DetectorViewModel.IsConnected):
                    // PropertyChanged can arrive off the UI thread, so the toolbar change is
                    // posted to the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        RefreshContextMenuItems();
                    });
                    break;
            }
        }

        protected override void OnAppearing()
        {
            // Scrolls the list back to its selected item and re-enables it before base.OnAppearing
            // runs.
            ListView listView = this.MeasurementPageView.FindByName<ListView>(measurementsListView);
            listView.ScrollTo(listView.SelectedItem, ScrollToPosition.MakeVisible, animated: true);
            listView.IsEnabled = true;

            base.OnAppearing();

            this.RefreshContextMenuItems();
        }

        private void RefreshContextMenuItems()
        {
            if (this.viewModel == null || !detectorViewModel.IsConnected)
            {
                this.ToolbarItems.Clear();
                return;
            }

            var contextMenuItems = viewModel?.ContextMenuItems;

            // Returning here leaves existing toolbar items in place rather than clearing them.
            if (contextMenuItems == null)
            {
                return;
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                // If the platform is Android. Add the Menu Items on toolbar
                foreach (ToolbarItem item in this.ToolbarItems.Where(x => x.Order == ToolbarItemOrder.Secondary).ToList())
                    this.ToolbarItems.Remove(item);

                // Each key becomes the label and each value the command, so three entries add
                // three overflow items after old secondary ones are removed.
                foreach (var command in contextMenuItems)
                {
                    var toolBarItem = new ToolbarItem
                    {
                        Text = command.Key,
                        Command = command.Value,
                        Order = ToolbarItemOrder.Secondary
                    };
                    this.ToolbarItems.Add(toolBarItem);
                }
            }
            else
            {
                // otherwise add a menu icon for more option item
                this.ToolbarItems.Clear();
                // Clearing first means repeated refreshes still leave exactly one icon item.
                this.ToolbarItems.Insert(this.ToolbarItems.Count, new ToolbarItem
                {
                    Order = ToolbarItemOrder.Primary,
                    Command = viewModel.MoreOptionsMenuTapped,
                    Icon = ThreeDotMenu,
                    Priority = 0,
                });
            }
        }
    }
}
