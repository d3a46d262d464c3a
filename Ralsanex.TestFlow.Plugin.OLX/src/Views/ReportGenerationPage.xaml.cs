/*
 * Runs report generation: the page asks its bound view model to generate a PDF report on every
 * appearance and opens the report link with the platform once the view model signals a ReportLink
 * change.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportGenerationPage : ContentPage
    {
        private readonly ReportGenerationViewModel viewModel;
        public ReportGenerationPage(ReportGenerationViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = this.viewModel = viewModel;
            this.viewModel.PropertyChanged += ViewModel_PropertyChanged;

            if (Device.RuntimePlatform == Device.Android)
            {
                toolbarLayoutForAndroid.IsVisible = true;
                toolbarLayoutForiOS.IsVisible = false;
            }
            else
            {
                toolbarLayoutForAndroid.IsVisible = false;
                toolbarLayoutForiOS.IsVisible = true;
            }
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(viewModel.ReportLink):
                    // PropertyChanged may arrive off the UI thread, so the link is opened on the
                    // main thread and read again when the callback runs.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // A null or empty link is skipped; a value that is not an absolute URI
                        // makes the Uri constructor throw.
                        if (viewModel != null && !string.IsNullOrEmpty(viewModel.ReportLink))
                        {
                            Device.OpenUri(new Uri(viewModel.ReportLink));
                        }
                    });
                    break;

            }
        }

        protected override void OnAppearing()
        {
            if(viewModel != null)
            {
                // This runs again on each reappearance, since the view model stays undisposed
                // while the page remains on a stack.
                viewModel.GeneratePdfReport();
            }
            base.OnAppearing();
        }

        /// <summary>
        /// The view model is disposed only once the page has left the navigation and modal stacks,
        /// so it stays usable when the page appears again.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (viewModel != null
                && !Navigation.NavigationStack.Contains(this)
                && !Navigation.ModalStack.Contains(this))
            {
                viewModel.Dispose();
            }
            base.OnDisappearing();
        }

    }
}
