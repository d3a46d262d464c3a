/*
 * Hosts an IdentificationView for the given view model and keeps the page in step with that view
 * model through two event subscriptions. Changes in whether the map address command can run add or
 * remove a toolbar button. A change of the request-user-selection property opens an action sheet,
 * and its answer goes back through SubmitUserSelection. Both handlers move to the main thread
 * before they touch the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using FipMobile.Ui.Views;
using Ralsanex.Catalog.Fip.ViewModels.Identification;
using Ralsanex.Fip.Resources;
using Ralsanex.Fip.Resources.Properties;
using Ralsanex.Fip.Resources.Properties.Fip;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace FipMobile.Ui.Pages
{
    /// <summary>
    /// Page for new measure wizard.
    /// </summary>    
    class IdentificationPage : ContentPage, IDisposable
    {
        /// <summary>
        /// Only created when the map address command is visible; otherwise it stays null and no
        /// CanExecuteChanged handler is attached.
        /// </summary>
        private readonly ToolbarItem _requestAddressToolbarItem;
        protected readonly IdentificationViewModel ViewModel;

        public IdentificationPage(IdentificationViewModel viewModel)
        {
            this.ViewModel = viewModel;

            Padding = new Thickness(0);

            IconImageSource = "identification.png";
            Title = Ralsanex.Fip.Resources.Properties.Fip.Resources.TitleIdentification;

            Content = new Views.IdentificationView(viewModel, this);

            if (viewModel.MapAdressCommand.IsVisible)
            {
                _requestAddressToolbarItem = new ToolbarItem
                {
                    IconImageSource = "ic_menu_request_address.png",
                    Order = ToolbarItemOrder.Default,
                    Text = Ralsanex.Fip.Resources.Properties.Fip.Resources.General_GetCivicAddress,
                    Command = viewModel.MapAdressCommand,
                };

                RefreshToolbar();
                // Attached after the first refresh, so the button starts in the right state and
                // then follows each CanExecute change.
                ViewModel.MapAdressCommand.CanExecuteChanged += MapAdressCommandOnCanExecuteChanged;
            }

            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
        }

        public void Dispose()
        {
            ViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
        }

        private void MapAdressCommandOnCanExecuteChanged(object sender, EventArgs eventArgs)
        {
            // Queued on the main thread so the toolbar collection is changed there, whichever
            // thread raises the event.
            Device.BeginInvokeOnMainThread(RefreshToolbar);
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == IdentificationViewModel.PropertyRequestUserSelection)
            {
                Device.BeginInvokeOnMainThread(RequestUserSelection);
            }
        }

        private async void RequestUserSelection()
        {
            // Any change of the property arrives here, so the sheet only opens while the flag is
            // set.
            if (!ViewModel.RequestUserSelection)
                return;

            var cancel = Ralsanex.Fip.Resources.Properties.Fip.Resources.General_Cancel;
            string selection = await DisplayActionSheet(Ralsanex.Fip.Resources.Properties.Fip.Resources.General_InputTheCivicAddressToField, cancel,null, ViewModel.AddressIdentificationFieldsName);

            // A dismissed sheet and a Cancel tap both become an empty string, so the view model
            // always gets an answer it can treat as no selection.
            if (string.IsNullOrEmpty(selection) || selection == cancel)
            {
                selection = string.Empty;
            }

            ViewModel.SubmitUserSelection(selection);
        }

        protected void RefreshToolbar()
        {
            // The button is added or removed only when its presence differs from CanExecute, so
            // repeated refreshes never add it twice.
            if (!ViewModel.MapAdressCommand.CanExecute(null))
            {
                if (ToolbarItems.Contains(_requestAddressToolbarItem))
                {
                    ToolbarItems.Remove(_requestAddressToolbarItem);
                }
            }
            else if (!ToolbarItems.Contains(_requestAddressToolbarItem))
            {
                ToolbarItems.Add(_requestAddressToolbarItem);
            }
        }
    }
}
