/*
 * Lists the probes that a DisconnectedViewModel currently offers and connects to the one the user
 * taps. The list's binding context is bound to the view model's FipsListSelection. That list is
 * mirrored into an ObservableCollection adapter, and each change of the selection's update count
 * queues a resync on the main thread. The tap handler is attached only while the view is
 * activated. A tap sets the selected index and then runs the connect command.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Ralsanex.Mvvm;
using Ralsanex.Fip.Models.Fip;
using Ralsanex.Fip.Resources.Properties.Fip;
using Ralsanex.Fip.ViewModels;
using Ralsanex.Fip.ViewModels.ViewModels.Connection;
using FipMobile.Ui;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Resources = Ralsanex.Fip.Resources.Properties.Fip.Resources;

namespace FipMobile.UiNew.Pages
{
    class MultiProbeDisconnectedView : DisconnectedView
    {
        private readonly ListView _probeList;

        public MultiProbeDisconnectedView(DisconnectedViewModel viewModel)
            : base(viewModel)
        {
            var contentLayout = new StackLayout {Orientation = StackOrientation.Vertical};
            var listLabel = new Label
            {
                Text = FipResources.Get("ProbeAvailables"),
                TextColor = Styles.DORLEREXLightBlue,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Center
            };
            contentLayout.Children.Add(listLabel);

            _probeList = new FipList();
            // Binding BindingContext rather than ItemsSource hands the ListSelectionViewModel
            // itself to FipList, which passes it to its adapter in OnBindingContextChanged.
            _probeList.SetBinding(BindingContextProperty, DisconnectedViewModel.PropertyFipsListSelection);

            contentLayout.Children.Add(_probeList);

            Content = contentLayout;
        }

        public override void Activate()
        {
            base.Activate();
            // The handler is attached here and removed in Deactivate, so taps connect only while
            // the view is active.
            _probeList.ItemTapped += ProbeListOnItemTapped;
        }

        public override void Deactivate()
        {
            _probeList.ItemTapped -= ProbeListOnItemTapped;
            base.Deactivate();
        }

        private void ProbeListOnItemTapped(object sender, ItemTappedEventArgs itemTappedEventArgs)
        {
            // The tapped item is looked up in the view model's own list rather than the adapter,
            // so the index is what SelectedIndex expects. A descriptor that has since left that
            // list gives -1, and the tap is ignored.
            var index = ViewModel.FipsListSelection.List.IndexOf((FipDescriptor)itemTappedEventArgs.Item);
            if (index < 0)
                return;

            ViewModel.FipsListSelection.SelectedIndex = index;
            // SelectedIndex is set first, so the connect command sees the tapped probe as the
            // current selection.
            ViewModel.ConnectSelectedFipCommand.Execute(null);
        }

        class FipList : ListView
        {
            private readonly FipListAdapter _fipListAdapter;

            public FipList()
            {
                _fipListAdapter = new FipListAdapter();
                // The adapter stays the ItemsSource for the list's whole life; only its contents
                // change.
                ItemsSource = _fipListAdapter;
                ItemTemplate = new DataTemplate(typeof(ProbeCell));
                HasUnevenRows = true;
            }

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();

                var viewModel = BindingContext as ListSelectionViewModel<FipDescriptor>;
                _fipListAdapter.SetViewModel(viewModel);
            }

            /// <summary>
            /// Keeps an ObservableCollection in step with a ListSelectionViewModel's List. The
            /// ListView then receives individual add and remove notifications instead of a replaced
            /// source.
            /// </summary>
            class FipListAdapter : ObservableCollection<FipDescriptor>
            {
                private ListSelectionViewModel<FipDescriptor> _viewModel;
                /// <summary>
                /// Serialises swapping the view model with UpdateList's read of it and with its
                /// edits of the collection.
                /// </summary>
                private readonly object _updateLock;

                public FipListAdapter()
                    : base()
                {
                    _updateLock = new object();
                }

                public void SetViewModel(ListSelectionViewModel<FipDescriptor> viewModel)
                {
                    // Passing the current view model again, including null twice, does nothing and
                    // queues no update.
                    if (viewModel == _viewModel)
                        return;

                    lock (_updateLock)
                    {
                        if (_viewModel != null)
                        {
                            _viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
                        }

                        _viewModel = viewModel;

                        if (_viewModel != null)
                        {
                            _viewModel.PropertyChanged += ViewModelOnPropertyChanged;
                        }
                    }

                    // A full resync is queued even when the new view model is null; in that case
                    // UpdateList clears the collection.
                    Device.BeginInvokeOnMainThread(UpdateList);
                }

                private void ViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
                {
                    // Only a change of the update count triggers a resync; other property changes
                    // of the selection are ignored.
                    if (e.PropertyName == ListSelectionViewModel.PropertyUpdateCount)
                    {
                        Device.BeginInvokeOnMainThread(UpdateList);
                    }
                }

                private void UpdateList()
                {
                    try
                    {
                        lock (_updateLock)
                        {
                            if (_viewModel == null)
                            {
                                Clear();
                                return;
                            }

                            // The snapshot keeps both loops comparing against one fixed list, even
                            // if the view model's list changes meanwhile.
                            var listCopy = _viewModel.List.ToList();

                            // we need to remove old items first, due to a bug in xamarin listview (when changing a list item value, the list view looses sync with the template)
                            foreach (var itemToRemove in this.Where(fipDescriptor => !listCopy.Contains(fipDescriptor)).ToList())
                            {
                                // The items to remove are gathered with ToList beforehand, so the
                                // collection is not modified while it is being enumerated.
                                if (Contains(itemToRemove))
                                    Remove(itemToRemove);
                            }

                            // Survivors keep their place and new items are appended. For example,
                            // an adapter holding [A, B, C] against a list [B, D] loses A and C and
                            // gains D, giving [B, D]. A list [D, B] against an adapter [B] gives
                            // [B, D], not [D, B].
                            foreach(var itemToAdd in listCopy)
                            {
                                if (!Contains(itemToAdd))
                                    Add(itemToAdd);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // UpdateList runs from BeginInvokeOnMainThread with nothing awaiting it,
                        // so exceptions are logged here instead of propagating.
                        Log.LogException(this, exception);
                    }
                }
            }
        }

        /// <summary>
        /// A row showing the probe's name above its serial number, both bound to FipDescriptor
        /// properties.
        /// </summary>
        class ProbeCell : ViewCell
        {
            public ProbeCell()
            {
                var labelModelName = new Label
                {
                    TextColor = Styles.DORLEREXLightBlue
                };
                labelModelName.SetBinding(Label.TextProperty, FipDescriptor.PropertyName);

                var labelSerialNumber = new Label
                {
                    TextColor = Styles.DarkColor
                };
                labelSerialNumber.SetBinding(Label.TextProperty, FipDescriptor.PropertySerialNumber);

                var labelsLayout = new StackLayout { 
                    Orientation = StackOrientation.Vertical, 
                    Children = { labelModelName, labelSerialNumber },
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };

                var layout = new Grid
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                // The star widths split the row 0.3 to 0.7. The labels go into the first column
                // only, so they get 30% of the width and the second column stays empty.
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.3, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.7, GridUnitType.Star) });
                layout.Children.Add(labelsLayout, 0, 0);
                View = layout;
            }

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
            }
        }
    }
}
