/*
 * Builds a picker for one predefined value and, when the selected property allows editing, an
 * extra custom value that the user types in. On iOS it fills a table with one PredefinedValueCell
 * per list item and an optional CustomValueCell in its own section. On Android it uses a bindable
 * radio group, optionally followed by a row with a radio button and an entry. Each tap, focus or
 * check handler clears selections in the view model before marking the new choice, so a predefined
 * choice and the custom choice replace each other. The whole view is rebuilt on every binding
 * context change.
 */
using System;
using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views.Create
{
    public class PredefinedListViewPage : ContentView
    {
        /// <summary>
        /// Set on every binding context change. Every handler reads it, so the context is expected
        /// to be a PredefinedListViewModel.
        /// </summary>
        private PredefinedListViewModel viewModel;
        /// <summary>
        /// Android only. This field and the radio button are created together, and only when
        /// editing is enabled, which is also the only time the handlers that use them are attached.
        /// </summary>
        private Entry customPredefinedValueEntry;
        private CustomRadioButton customPredefinedRadioButton;
        private BindableRadioGroup<PredefinedViewModel> predefinedValueRadioGroup;
        /// <summary>
        /// Shared limit for the Android entry and the entry of CustomValueCell.
        /// </summary>
        public const int CustomEntryMaxLength = 256;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The as-cast leaves the field null when the context is some other type.
            viewModel = BindingContext as PredefinedListViewModel;

            // Replaces Content on each call, so a new context gets fresh controls built from its
            // lists.
            InitializeValueView();
        }

        private void InitializeValueView()
        {
            // Neither case matches on other platforms, so Content is left unchanged there.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    {
                        var tableView = new ExtendedTableView
                        {
                            Intent = Xamarin.Forms.TableIntent.Form,
                            HasUnevenRows = true
                        };
                        // A fixed height of 44 is set even though HasUnevenRows is enabled.
                        tableView.RowHeight = 44;
                        var root = new TableRoot();
                        tableView.Root = root;
                        var tableSection = new TableSection();
                        root.Add(tableSection);

                        // Cells follow list order, and each binds to its own item, so the item's
                        // IsSelected drives that cell's selected state.
                        for (var i = 0; i < viewModel.PredefinedPropertyList.Count; i++)
                        {
                            var valueCell = new PredefinedValueCell
                            {
                                BindingContext = viewModel.PredefinedPropertyList[i]
                            };

                            valueCell.Tapped += ValueItem_Tapped;
                            tableSection.Add(valueCell);
                        }

                        // The custom cell appears only when the selected property allows editing,
                        // and it goes in a separate section below the predefined values.
                        if (viewModel.SelectedPredefinedProperty.IsEditEnable)
                        {
                            var customValueSection = new TableSection();
                            var customValueCell = new CustomValueCell
                            {
                                BindingContext = viewModel.CustomPredefinedProperty
                            };
                            customValueCell.Tapped += CustomValueItem_Tapped;
                            customValueSection.Add(customValueCell);
                            root.Add(customValueSection);
                        }
                        Content = tableView;
                        break;
                    }
                case Device.Android:
                    {
                        predefinedValueRadioGroup = new BindableRadioGroup<PredefinedViewModel>(0);
                        // The ItemsSource path is resolved against the binding context inherited
                        // from this view, which is the view model.
                        predefinedValueRadioGroup.SetBinding(BindableRadioGroup<PredefinedViewModel>.ItemsSourceProperty, PredefinedListViewModel.PropertyPredefinedPropertyList, BindingMode.TwoWay);
                        predefinedValueRadioGroup.CheckedChanged += PredefinedValueRadioGroup_CheckedChanged;
                        var innerLayout = new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Start,
                            BackgroundColor = Color.White,
                            Children = { predefinedValueRadioGroup }
                        };
                        ScrollView scrollView;
                        if (viewModel.SelectedPredefinedProperty.IsEditEnable)
                        {
                            var box = new BoxView
                            {
                                HeightRequest = 1,
                                BackgroundColor = Color.Black,
                                HorizontalOptions = LayoutOptions.FillAndExpand
                            };
                            customPredefinedRadioButton = new CustomRadioButton
                            {
                                BindingContext = viewModel.CustomPredefinedProperty
                            };
                            customPredefinedRadioButton.CheckedChanged += CustomValueCheckedChanged;
                            // The custom property's IsSelected and IsEditable drive the button's
                            // checked state and visibility.
                            customPredefinedRadioButton.SetBinding(CustomRadioButton.CheckedProperty, "IsSelected", BindingMode.TwoWay);
                            customPredefinedRadioButton.SetBinding(IsVisibleProperty, "IsEditable", BindingMode.TwoWay);

                            customPredefinedValueEntry = new Entry
                            {
                                Placeholder = ResourceTestFlowMobile.CUSTOM_PREDEFINED_VALUE,
                                FontSize = 14,
                                MaxLength = CustomEntryMaxLength,
                                HorizontalOptions = LayoutOptions.FillAndExpand
                            };
                            customPredefinedValueEntry.SetBinding(Entry.TextProperty, "DisplayName", BindingMode.TwoWay);
                            customPredefinedValueEntry.SetBinding(IsVisibleProperty, "IsEditable", BindingMode.TwoWay);
                            // The entry binds to the custom property, so the typed text is written
                            // two-way to its DisplayName.
                            customPredefinedValueEntry.BindingContext = viewModel.CustomPredefinedProperty;
                            customPredefinedValueEntry.Focused += CustomValueEntry_Focused;

                            var editLayout = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Start,
                                BackgroundColor = Color.White,
                                Children = { customPredefinedRadioButton, customPredefinedValueEntry }
                            };
                            // editLayout has no binding context of its own, so IsEditable is
                            // looked up on the inherited context rather than on the custom
                            // property.
                            editLayout.SetBinding(IsVisibleProperty, "IsEditable", BindingMode.TwoWay);
                            innerLayout.Children.Add(box);
                            innerLayout.Children.Add(editLayout);
                        }
                        scrollView = new ScrollView
                        {
                            Content = innerLayout
                        };
                        Content = scrollView;
                        break;
                    }
            }
        }

        /// <summary>
        /// Focusing the entry clears the predefined selections and checks the custom radio button,
        /// so the typed value becomes the active choice.
        /// </summary>
        private void CustomValueEntry_Focused(object sender, FocusEventArgs e)
        {
            viewModel.ResetPredefinedProperties();
            customPredefinedRadioButton.Checked = true;
        }

        private void CustomValueCheckedChanged(object sender, EventArgs eventArgs)
        {
            var radioButton = sender as CustomRadioButton;
            // Only a change to checked acts. Unchecking the custom button does nothing here,
            // because the group handler already clears the custom value.
            if (radioButton?.Checked == true)
            {
                viewModel.ResetPredefinedProperties();
                customPredefinedValueEntry.Focus();
            }
        }

        /// <summary>
        /// Clears the custom and predefined selections first, then selects the item at the given
        /// index. For example, index 2 sets PredefinedPropertyList[2].IsSelected and copies the
        /// button text into PredefinedProperty.
        /// </summary>
        private void PredefinedValueRadioGroup_CheckedChanged(object sender, int index)
        {
            var radioButton = sender as CustomRadioButton;
            viewModel.ResetCustomPredefined();
            viewModel.ResetPredefinedProperties();
            // A sender that is not a CustomRadioButton makes radioButton?.Id null, which is not
            // -1, so the block still runs and PredefinedProperty becomes null.
            if (radioButton?.Id != -1)
            {
                viewModel.PredefinedPropertyList[index].IsSelected = true;
                viewModel.PredefinedProperty = radioButton?.Text;
            }
        }

        void ValueItem_Tapped(object sender, EventArgs e)
        {
            var cell = (PredefinedValueCell) sender;
            // Tapping the cell that is already selected changes nothing and skips the resets.
            if (cell.IsSelected) return;
            viewModel.ResetCustomPredefined();
            viewModel.ResetPredefinedProperties();
            // The cast to Label works because PredefinedValueCell always sets its View to a Label.
            viewModel.PredefinedProperty = ((Label)cell.View).Text;
            // Setting IsSelected pushes back to the bound item through the two-way binding.
            cell.IsSelected = true;
        }

        void CustomValueItem_Tapped(object sender, EventArgs e)
        {
            var customValueCell = (CustomValueCell)sender;
            // The cell's View is the EntryControl built in its constructor. The entry starts
            // disabled, so it is enabled here before focus is requested.
            var customValueEntry = (Entry) customValueCell.View;
            customValueCell.IsSelected = true;
            customValueEntry.IsEnabled = true;
            customValueEntry.Focus();
            // Only the predefined selections are cleared, so the custom text already typed is
            // kept.
            viewModel.ResetPredefinedProperties();
        }
    }

    /// <summary>
    /// iOS row that shows an item's DisplayName in one line, truncated at the tail, with IsSelected
    /// bound two-way to the item.
    /// </summary>
    internal class PredefinedValueCell : BaseViewCell
    {
        internal PredefinedValueCell()
        {
            SetViewCellForIos();
        }

        private void SetViewCellForIos()
        {
            var view = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 16
            };
            view.SetBinding(Label.TextProperty, "DisplayName");
            this.SetBinding(IsSelectedProperty, "IsSelected", BindingMode.TwoWay);
            View = view;
        }
    }

    internal class CustomValueCell : BaseViewCell
    {
        /// <summary>
        /// Editable only between a tap on the cell, which enables it, and losing focus, which
        /// disables it again.
        /// </summary>
        private readonly EntryControl customValueEntry;

        internal CustomValueCell()
        {
            customValueEntry = new EntryControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 0, 0),
                FontSize = 16,
                MaxLength = PredefinedListViewPage.CustomEntryMaxLength,
                IsEnabled = false,
                Placeholder = ResourceTestFlowMobile.CUSTOM_PREDEFINED_VALUE
            };
            customValueEntry.Unfocused += CustomValueEntry_Unfocused;
            customValueEntry.SetBinding(Entry.TextProperty, "DisplayName", BindingMode.TwoWay);
            View = customValueEntry;
            this.SetBinding(IsSelectedProperty, "IsSelected", BindingMode.TwoWay);
        }

        /// <summary>
        /// Disabling on unfocus means the next edit needs another tap on the cell, which goes
        /// through CustomValueItem_Tapped and clears the predefined selections.
        /// </summary>
        private void CustomValueEntry_Unfocused(object sender, FocusEventArgs e)
        {
            customValueEntry.IsEnabled = false;
        }
    }
}
