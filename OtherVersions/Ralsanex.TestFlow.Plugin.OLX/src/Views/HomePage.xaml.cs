/*
 * Code-behind for the measurement list page, whose toolbar menu depends on the detector's
 * connection state. The page binds to the detector view model, while the home page view model
 * supplies the menu commands. The toolbar is rebuilt each time the page appears and whenever
 * IsConnected changes. On Android each menu entry becomes its own overflow item; on other
 * platforms a single three-dot button opens the options instead.
 */
using Ralsanex.TestFlow.Plugin.OLX.Core;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        //Property is Used to Bind ContextMenu with viewmodel.
        public static readonly string PropertyContextMenuItems = "ContextMenuItems";

        /// <summary>
        /// Name used to find the list view inside MeasurementPageView.
        /// </summary>
        private const string measurementsListView = "MeasurementsListView";
        private const string ThreeDotMenu = "ThreeDot.png";
        
        /// <summary>
        /// Source of the menu commands only; the binding context is the detector view model.
        /// </summary>
        HomePageViewModel viewModel;
        DetectorViewModel detectorViewModel;

        public HomePage(HomePageViewModel viewModel)
        {            
            InitializeComponent();
            ListPage.Title = Ralsanex.TestFlow.Plugin.OLX.Resources.Resources.OpticalExplorer;
            this.viewModel = viewModel;
            detectorViewModel = Factory.IocInstance.Get<DetectorViewModel>();
            BindingContext = detectorViewModel;
            // Keeps the toolbar in step with connection changes while the page is shown.
            detectorViewModel.PropertyChanged += DetectorViewModel_PropertyChanged;
            NavigationPage.SetBackButtonTitle(this, Ralsanex.TestFlow.Plugin.OLX.Resources.Resources.GENERAL_BACK);
        }

        private void DetectorViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DetectorViewModel.IsConnected))
            {
                // The change may be raised off the UI thread, and toolbar edits must run on the
                // main thread.
                Device.BeginInvokeOnMainThread(()=> RefreshContextMenuItems());
            }
        }

        protected override void OnAppearing()
        {
            var listView = MeasurementPageView.FindByName<ListView>(measurementsListView);
            // Brings the previously selected measurement back into view before enabling the list.
            listView.ScrollTo(listView.SelectedItem, ScrollToPosition.Start, true);
            listView.IsEnabled = true;
            base.OnAppearing();
            RefreshContextMenuItems();
        }

        private void RefreshContextMenuItems()
        {
            // A missing view model or a disconnected detector leaves no menu at all.
            if(viewModel == null || ! detectorViewModel.IsConnected)
            {
                ToolbarItems.Clear();
                return;
            }
            Dictionary<string, System.Windows.Input.ICommand> fileMenuItems = viewModel.ContextMenuItems;
            // A null dictionary leaves the current toolbar as it is.
            if (fileMenuItems == null)
            {
                return;
            }
            if (Device.RuntimePlatform == Device.Android)
            {
                // Collecting menu items that have order Secondary, to remove them
                List<ToolbarItem> toBeRemoved = ToolbarItems.Where(x => x.Order == ToolbarItemOrder.Secondary)?.ToList();
                // Removing only Secondary items keeps any Primary toolbar items in place.
                foreach (ToolbarItem r in toBeRemoved)
                {
                    ToolbarItems.Remove(r);
                }

                // Creating menu items for available file command
                foreach (var item in fileMenuItems)
                {
                    // Each key becomes the label and each value its command, so a dictionary with
                    // two entries gives two overflow items.
                    var toolbarItem = new ToolbarItem
                    {
                        Text = item.Key,
                        Command = item.Value,
                        Order = ToolbarItemOrder.Secondary                        
                    };
                    ToolbarItems.Add(toolbarItem);
                }                
            }
            else
            {
                ToolbarItems.Clear(); //Dynamocally Set List of Toolbar for iOs Platform                
                // After Clear, Count is zero, so this inserts at the start.
                ToolbarItems.Insert(ToolbarItems.Count, new ToolbarItem
                {
                    Order = ToolbarItemOrder.Primary,
                    Command = viewModel.MoreOptionsMenuTapped,
                    Icon = ThreeDotMenu,
                    Priority = 0 //Priority is set to zero so that it will appear first in the list
                });
            }
        }
    }
}
