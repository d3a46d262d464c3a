/*
 * Shows the view model's per-wavelength results in a list, and rebinds and resizes that list
 * whenever the view model reports that ResultsPerWavelength changed.
 */
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    public partial class MultiWavelengthView : ContentView
    {
        private readonly MultiWavelengthViewModel viewModel;

        public MultiWavelengthView()
        {
            viewModel = Factory.IocInstance.Get<MultiWavelengthViewModel>();
            BindingContext = viewModel;
            InitializeComponent();
            // Subscribing after InitializeComponent means ListDetails, created by the XAML, exists
            // before the handler can use it.
            viewModel.PropertyChanged += MultiWavelengthViewModel_PropertyChanged;
        }

        private void MultiWavelengthViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "ResultsPerWavelength")
            {
                ListDetails.ItemsSource = viewModel.ResultsPerWavelength;

                // Each result gets 60 units of height, plus 10 added below; three results give
                // 190.
                if (viewModel.ResultsPerWavelength != null)
                    ListDetails.HeightRequest = 60 * viewModel.ResultsPerWavelength.Count;

                ListDetails.HeightRequest += 10;
            }
        }
    }
}
