namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    using System;
    using System.Collections.Generic;

    using Ralsanex.TestFlow.Plugin.Opm.ViewModels;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Device List View.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceListView : ContentView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceListView"/> class.
        /// </summary>
        public DeviceListView()
        {
            this.InitializeComponent();
            // The view model is resolved here, not passed in.
            this.BindingContext = Factory.IocInstance.Get<DeviceListViewModel>();
        }

        /// <summary>
        /// Cancels the refreshing.
        /// </summary>
        private void CancelRefreshing(object sender, EventArgs e)
        {
            // Only a ListView sender clears its spinner, so this handler does nothing when wired
            // to any other control's refresh event.
            if (sender is ListView list)
            {
                // Clearing IsRefreshing at once ends the pull-to-refresh spinner without
                // reloading; the list keeps showing the shared model's data.
                list.IsRefreshing = false;
            }
        }
    }
}
