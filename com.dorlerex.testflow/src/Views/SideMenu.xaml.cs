/*
 * Sizes the side menu's off-job list to fit its open off-job commands. The page tracks whichever
 * SideMenuViewModel is its binding context and moves its PropertyChanged subscription when that
 * context changes. A change to the open off-job commands then resizes the list on the UI thread,
 * at 40 units per row.
 */
using System;
using Ralsanex.TestFlowNG.ViewModels;

using Ralsanex.Mvvm;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SideMenu : ContentPage
    {
        private const int HeightOffJobCell = 40;
        private SideMenuViewModel _viewModel;
        public SideMenu()
        {
            this.InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            // Starts at one row's height until a view model reports its commands.
            OffJobList.HeightRequest = HeightOffJobCell;
        }

        #region BindingContext
        /// <summary>
        /// Called when the page is loaded and the view model is connected to this page
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            SideMenuViewModel newVM = BindingContext as SideMenuViewModel;
            // The same instance, or null twice, needs no rewiring. A binding context that is not a
            // SideMenuViewModel counts as null.
            if (_viewModel == newVM)
            {
                return;
            }

            if (_viewModel != null)
            {
                // Unsubscribes the old view model so it stops resizing this page.
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            _viewModel = newVM;

            if (_viewModel != null)
            {
                _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            }

        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == SideMenuViewModel.PropertyOpenOffJobCommands)
            {
                RefreshOffJobListHeight();
            }
        }

        private void RefreshOffJobListHeight()
        {
            // The height is a view property, so the update is marshalled to the UI thread
            // whichever thread raised the change.
            TaskRunner.Current.RunOnUiThread(() =>
            {
                // For example, three commands give 3 × 40 = 120. With zero commands the previous
                // height is kept.
                if (_viewModel != null && _viewModel.OpenOffJobCommands.Count > 0)
                {
                    OffJobList.HeightRequest = (_viewModel.OpenOffJobCommands.Count) * HeightOffJobCell;
                }
            });  
        }
        #endregion
    }
}
