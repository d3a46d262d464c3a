/*
 * Shows either a "no measurement" message or an incompatible-result message, and switches between
 * them when the view model resolved from the IoC container reports a change to IsResultCompatible.
 * Label text and colour are updated on the main thread. IsOffJob sets only the background colour.
 */
using Ralsanex.TestFlow.Plugin.Opm.Common;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoMeasurementAvailableView : ContentView
    {
        NoMeasurementViewModel viewModel;
        private bool isOffJob;

        public NoMeasurementAvailableView ()
        {
            InitializeComponent();
            BtnManualEntry.Text = Opm.Resources.Resources.MANUAL_ENTRY_BUTTON;
			// The handler is attached to this resolved instance, but the handler reads the current
			// BindingContext, so replacing the context changes which object it checks.
			var vm = Factory.IocInstance.Get<NoMeasurementViewModel>();
			BindingContext = vm;
			vm.PropertyChanged += NoMeasurementViewModel_PropertyChanged;
			// The view starts in the incompatible state until the view model reports a compatible
			// result.
			LblNoMeasurementsAvailable.TextColor = Color.FromHex("#4b4e51");
			LblNoMeasurementsAvailable.Text = Opm.Resources.Resources.InCompatibleResult;
			LblIncompatibleResult.Text = Opm.Resources.Resources.InCompatibleResultValue;

		}

		private void NoMeasurementViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// PropertyChanged may be raised off the UI thread, so label changes are queued onto
			// the main thread.
			MainThread.BeginInvokeOnMainThread(() =>
			{
				if (e.PropertyName == "IsResultCompatible")
				{
					viewModel = this.BindingContext as NoMeasurementViewModel;
					if(viewModel!=null)
					{
						if(viewModel.IsResultCompatible)
						{
							// The compatible branch leaves LblIncompatibleResult's text as it was.
							LblNoMeasurementsAvailable.TextColor = Color.FromHex("#999999");
							LblNoMeasurementsAvailable.Text = Opm.Resources.Resources.NoMeasurement;
						}
						else
						{
							LblNoMeasurementsAvailable.TextColor = Color.FromHex("#4b4e51");
							LblNoMeasurementsAvailable.Text = Opm.Resources.Resources.InCompatibleResult;
							LblIncompatibleResult.Text = Opm.Resources.Resources.InCompatibleResultValue;
						}
					}
					
				}
			});
		}

		public bool IsOffJob
        {
            get
            {
                return this.isOffJob;
            }
            set
            {
                if (value)
                {
                    // Off job, Android gets a transparent background and other platforms get
                    // white.
                    this.BackgroundColor = Device.RuntimePlatform == "Android" ? Color.Transparent : Color.White;
                }
                else
                {
                    this.BackgroundColor = Color.FromHex("#ebebeb");
                }
                this.isOffJob = value;
            }
        }
    }
}
