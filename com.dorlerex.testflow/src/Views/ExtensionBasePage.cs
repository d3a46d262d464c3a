/*
 * Hosts an extension view model's views inside a Xamarin.Forms page. When the binding context
 * changes, the page moves its PropertyChanged subscription to the new view model and rebuilds both
 * the main content and the modal page. Later property notifications are marshalled to the UI
 * thread through TaskRunner and routed to the matching refresh: main view, modal page or context
 * menu. Appearing and disappearing are reported to the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Extensions;
using Ralsanex.TestFlowNGMobile.App.Interface;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    abstract class ExtensionBasePage<TViewModel> : ContentPage
        where TViewModel : ExtensionViewModelBase
    {
        /// <summary>
        /// Raised through OnPropertyChanged so that anything bound to ContextMenuItems reads it
        /// again; the string matches the property name.
        /// </summary>
        public static readonly string PropertyContextMenuItems = "ContextMenuItems";
        protected TViewModel ViewModel { get; private set; }
        private readonly INavigator _navigator;
        private readonly TestFlowDialogService _dialogService;
        /// <summary>
        /// Reads straight from ViewModel, so it needs a bound view model.
        /// </summary>
        public List<KeyValuePair<string, System.Windows.Input.ICommand>> ContextMenuItems => ViewModel.ContextMenuItems;
        
        protected ExtensionBasePage(INavigator navigator, TestFlowDialogService dialogService)
        {
            _navigator = navigator;
            _dialogService = dialogService;
        }
        
        /// <summary>
        /// Unsubscribing from the old view model first means a replaced view model no longer
        /// triggers refreshes on this page.
        /// </summary>
        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (ViewModel != null)
                ViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
            ViewModel = BindingContext as TViewModel;
            if (ViewModel != null)
                ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
            // The main view is refreshed before the modal page, and each refresh pops a modal
            // first.
            await RefreshMainView();
            await RefreshModalPage();
        }

        protected virtual void ViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Notifications may arrive on any thread, so each refresh is posted to the UI thread
            // instead of touching the page directly.
            if (e.PropertyName == ExtensionViewModelBase.PropertyMainView)
            {
                TaskRunner.Current.RunOnUiThread(async () => await RefreshMainView());
            }
            else if (e.PropertyName == ExtensionViewModelBase.PropertyModalPage)
            {
                TaskRunner.Current.RunOnUiThread(async () => await RefreshModalPage());
            }
            else if (e.PropertyName == ExtensionViewModelBase.PropertyContextMenuItems)
            {
                TaskRunner.Current.RunOnUiThread(RefreshContextMenuItems);
            }
        }

        /// <summary>
        /// Content is replaced only when MainView is a View. A null or non-View value keeps the
        /// current content, although a modal has already been popped.
        /// </summary>
        private async Task RefreshMainView()
        {
            await _navigator.PopModalAsync();
            if (ViewModel == null)
                return;
            var v = ViewModel.MainView as View;
            if (v == null)
                return;
            Content = v;
        }

        /// <summary>
        /// Popping first lets the new ModalPage replace the shown one instead of being pushed over
        /// it. A null or non-Page value leaves nothing pushed.
        /// </summary>
        private async Task RefreshModalPage()
        {
            await _navigator.PopModalAsync();
            if (ViewModel == null)
                return;
            var v = ViewModel.ModalPage as Page;
            if (v == null)
                return;
            await _navigator.PushModalAsync(v);
        }

        /// <summary>
        /// Only secondary items are rebuilt, so primary toolbar items that subclasses add stay in
        /// place. Android gets real menu items; other platforms only get the change notification.
        /// </summary>
        private void RefreshContextMenuItems()
        {
            // ToList copies the matches before removal, because removing from ToolbarItems while
            // enumerating it would throw.
            var toolbarItems = ToolbarItems.Where(x=> x.Order == ToolbarItemOrder.Secondary).ToList();
            foreach (var toolbarItem in toolbarItems)
            {
                ToolbarItems.Remove(toolbarItem);
            }
            if (ViewModel == null || ViewModel.ContextMenuItems == null)
            {
                OnPropertyChanged(PropertyContextMenuItems);
                return;
            }
            // ToDictionary throws ArgumentException if two entries share a key, for example two
            // items both titled the same.
            var r = ViewModel.ContextMenuItems.ToDictionary(x => x.Key, y => y.Value);
            if (Device.RuntimePlatform == Device.Android)
            {
                foreach (var o in r)
                {
                    var toolbarItem = new ToolbarItem()
                    {
                        Text = o.Key,
                        Command = o.Value,
                        Order = ToolbarItemOrder.Secondary
                    };
                    ToolbarItems.Add(toolbarItem);
                }
            }
            else
            {
                OnPropertyChanged(PropertyContextMenuItems);
            }
        }

        /// <summary>
        /// Returning false marks the back press as unhandled, so the default back navigation goes
        /// ahead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        protected override void OnAppearing()
        {
            ViewModel?.NotifyViewShowing();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            ViewModel?.NotifyViewHiding();
            base.OnDisappearing();
        }
    }
}
