/*
 * Displays a result page bound to its view model, and on phones shrinks one label's font as its
 * text grows. The constructor binds the page and subscribes to the view model's property changes,
 * which the handler filters for TypeNWavelength. Back navigation is handed to the same view model.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Ralsanex.TestFlow.Plugin.Opm.Views.Common;
using Ralsanex.TestFlow.Plugin.Opm.Views.Controls;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class OffJobResultPage : CommonToolbarPage, IGoBackPage
    {
        /// <summary>
        /// Kept so the page can forward GoBack to the view model.
        /// </summary>
        readonly OffJobResultPageViewModel offJobResultPageViewModel;

        public OffJobResultPage(OffJobResultPageViewModel viewModel)
        {
            this.InitializeComponent();

            BindingContext = viewModel;
            offJobResultPageViewModel = viewModel;
            // From here on, each TypeNWavelength change re-sizes the label.
            offJobResultPageViewModel.PropertyChanged += OffJobResultPageViewModel_PropertyChanged;
        }

        void OffJobResultPageViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(OffJobResultPageViewModel.TypeNWavelength))
            {
                // Tablets always get size 20, whatever the text length.
                if(Device.Idiom == TargetIdiom.Tablet)
                {
                    LblTypeNWavelength.FontSize = 20;
                }
                else if(LblTypeNWavelength.Text.Length <= 25)
                {
                    LblTypeNWavelength.FontSize = 20;
                }
                else if(LblTypeNWavelength.Text.Length <= 29)
                {
                    LblTypeNWavelength.FontSize = 18;
                }
                else if(LblTypeNWavelength.Text.Length <= 34)
                {
                    // A 30-character text passes neither the 25 nor the 29 limit, so it gets 15.
                    LblTypeNWavelength.FontSize = 15;
                }
                else if(LblTypeNWavelength.Text.Length <= 37)
                {
                    LblTypeNWavelength.FontSize = 14;
                }
                else if(LblTypeNWavelength.Text.Length <= 49)
                {
                    LblTypeNWavelength.FontSize = 10;
                }
                else
                {
                    // Text longer than 49 characters falls through to the smallest size.
                    LblTypeNWavelength.FontSize = 7;
                }
            }
        }

        #region IGoBackPage implementation

        /// <summary>
        /// Navigation is left entirely to the view model.
        /// </summary>
        public void GoBack()
            => offJobResultPageViewModel.GoBack();

        #endregion
    }
}
