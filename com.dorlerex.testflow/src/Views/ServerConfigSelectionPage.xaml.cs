using System;
using Ralsanex.TestFlowNG.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    /// <summary>
    /// This is the popup page in which the user selects the server configuration.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServerConfigPopupPage : PopupPage
    {
        private ServerConfigViewModel viewmodel;
        private DateTime appearedTimeStamp;

        /// <summary>
        /// Constructor
        /// </summary>
        public ServerConfigPopupPage()
        {
            InitializeComponent();
        }

        /// <inheritdoc />
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Stays null if the binding context is not a ServerConfigViewModel; Close then does
            // nothing.
            this.viewmodel = this.BindingContext as ServerConfigViewModel;
        }

        /// <summary>
        /// In case the backbutton is pressed, the viewmodel is closed.
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // The view model is closed before the base back handling runs.
            this.Close();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Gets the appearing time stamp
        /// </summary>
        protected override void OnAppearing()
        {
            // Set before base so the background-tap check always measures from this appearance.
            this.appearedTimeStamp = DateTime.UtcNow;
            base.OnAppearing();
        }

        /// <inheritdoc />
        protected override bool OnBackgroundClicked()
        {
            // A tap within the first second of appearing is ignored, so a tap that opened the
            // popup cannot also close it. CloseWhenBackgroundIsClicked is False in the XAML, so
            // Close here is the only background dismissal.
            double seconds = (DateTime.UtcNow - this.appearedTimeStamp).TotalSeconds;
            if (seconds > 1)
            {
                this.Close();
            }

            return base.OnBackgroundClicked();
        }

        /// <summary>
        /// Close Method
        /// </summary>
        private void Close()
        {
            this.viewmodel?.Close();
        }
    }
}
