/*
 * Resolves its view model from the IoC container, binds to it, and reacts to its property changes:
 * the list is hidden while the view model refreshes, and the screen stays awake until measurement
 * synchronization completes.
 */
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Ralsanex.TestFlow.Plugin.Opm.Views.Behaviors;
using Ralsanex.TestFlow.Plugin.Opm.Views.Converter;
using Ralsanex.TestFlow.Plugin.Opm.Views.Controls;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasurementListView
    {
        private MeasurementPageViewModel viewModel;

        public MeasurementListView()
        {
            this.InitializeComponent();

            // The view model comes from the container rather than being created here, so the view
            // binds to whatever instance the container returns.
            this.viewModel = Factory.IocInstance.Get<MeasurementPageViewModel>();

            this.BindingContext = this.viewModel;

            this.viewModel.PropertyChanged += this.MeasurementPageViewModel_PropertyChanged;
        }

        private void MeasurementPageViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(MeasurementPageViewModel.IsRefreshing):
                    if (this.viewModel != null)
                    {
                        this.MeasurementsListView.IsVisible = !this.viewModel.IsRefreshing;
                    }
                    // Clears the list's own pull-to-refresh indicator on every refresh change.
                    this.MeasurementsListView.IsRefreshing = false;
                    break;

                case nameof(MeasurementPageViewModel.IsMeasurementSynchronizationComplete):
                    // Keeps the display on while synchronization is incomplete.
                    DeviceDisplay.KeepScreenOn = !this.viewModel.IsMeasurementSynchronizationComplete;
                    break;
            }
        }
    }
}
