/*
 * Builds the wavelength picker for a manual result and rebuilds its content each time the binding
 * context changes to a ManualResultWavelengthViewModel. On iOS it renders a table with one cell
 * per listed wavelength, plus a section holding an entry for a custom value. On Android it renders
 * a bindable radio group, a divider, and a radio button paired with an entry. The tap, focus and
 * check handlers call ResetWavelengthList, and list picks also call ResetCustomWavelength, so only
 * the newest choice stays marked. Other platforms get no content.
 */
using System;
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.ManualResult;
using Ralsanex.TestFlow.Plugin.Opm.Views.Controls;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.ManualResult
{
    class ManualResultWavelengthView : ContentView
    {
        /// <summary>
        /// Shared with CustomWaveLengthCell, so the typed wavelength is capped at four characters
        /// on both platforms.
        /// </summary>
        public const int CUSTOM_ENTRY_MAX_LENGTH = 4;

        private ManualResultWavelengthViewModel viewModel;
        private Entry customWavelengthEntry;
        private CustomRadioButton customWavelengthRadioButton;

        private BindableRadioGroup<ManualResultWavelengthListModel> waveLengthRadioGroup;
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Every context change builds new controls and subscribes new handlers. If the context
            // is not this view-model type, viewModel is null, and InitializeView throws on iOS or
            // Android when it first reads it.
            viewModel = this.BindingContext as ManualResultWavelengthViewModel;
            InitializeView();
        }

        private void InitializeView()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                TableView tableview = new ManualResultTableView
                {
                    Intent = TableIntent.Form,
                    RowHeight = 44,

                };
                TableRoot root = new TableRoot();
                tableview.Root = root;

                TableSection section = new TableSection();

                root.Add(section);

                // Each list item gets its own cell bound to that item. All cells share one tap
                // handler, which tells them apart by sender.
                for (int i = 0; i < viewModel.ManualResultWavelengthList.Count; i++)
                {
                    var cell = new ResultWavelengthCell();
                    cell.BindingContext = viewModel.ManualResultWavelengthList[i];
                    cell.Tapped += this.CustomWavelengthItem_Tapped;
                    section.Add(cell);
                }

                // The custom entry sits in its own section after the list. It is bound to the view
                // model's CustomWavelength object, not to a list item.
                TableSection customWavelengthSection = new TableSection();
                var customWaveLengthCell = new CustomWaveLengthCell();
                customWaveLengthCell.BindingContext = viewModel.CustomWavelength;
                customWaveLengthCell.Tapped += this.CustomWavelengthViewCellItem_Tapped;

                customWavelengthSection.Add(customWaveLengthCell);

                root.Add(customWavelengthSection);

                Content = new ScrollView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = tableview
                };
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                this.waveLengthRadioGroup = new BindableRadioGroup<ManualResultWavelengthListModel>(0);
                // Items come from ManualResultWavelengthList through the binding context this view
                // inherits.
                this.waveLengthRadioGroup.SetBinding(
                    BindableRadioGroup<ManualResultWavelengthListModel>.ItemsSourceProperty,
                    nameof(ManualResultWavelengthViewModel.ManualResultWavelengthList),
                    BindingMode.TwoWay, null, null);


                this.waveLengthRadioGroup.CheckedChanged += this.CustomWavelengthRadioGroup_CheckedChanged;

                BoxView line = new BoxView
                {
                    HeightRequest = 1,
                    BackgroundColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                this.customWavelengthRadioButton = new CustomRadioButton();

                this.customWavelengthRadioButton.BindingContext = viewModel.CustomWavelength;
                this.customWavelengthRadioButton.CheckedChanged += CustomWavelengthCheckedChanged;

                // Checked is bound two-way to IsSelected on CustomWavelength, so setting that flag
                // in the view model checks or unchecks the button, and the reverse.
                this.customWavelengthRadioButton.SetBinding(CustomRadioButton.CheckedProperty,
                    nameof(ManualResultWavelengthListModel.IsSelected), BindingMode.TwoWay, null, null);

                this.customWavelengthEntry = new Entry
                {
                    Placeholder = Opm.Resources.Resources.ManualResultWavelengthPlaceholder,
                    Keyboard = Keyboard.Numeric,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    FontSize = 14,
                    MaxLength = CUSTOM_ENTRY_MAX_LENGTH
                };

                // The path resolves against CustomWavelength once the next line sets it as the
                // context. WavelengthValue then mirrors the entry text both ways.
                this.customWavelengthEntry.SetBinding(Entry.TextProperty, nameof(viewModel.CustomWavelength.WavelengthValue),
                    BindingMode.TwoWay, null, null);
                this.customWavelengthEntry.BindingContext = viewModel.CustomWavelength;
                this.customWavelengthEntry.Focused += CustomWavelengthEntry_Focused;
                this.customWavelengthEntry.TextChanged += CustomWavelengthEntry_TextChanged;

                StackLayout customWavelengthLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.White,
                    Children = {
                        customWavelengthRadioButton, customWavelengthEntry
                    },
                    Padding = waveLengthRadioGroup.Padding = new Thickness(10, 0, 0, 0)
                };

                StackLayout mainLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.White,
                    Children = {
                      waveLengthRadioGroup,line,customWavelengthLayout
                    }
                };


                Content = new ScrollView
                {
                    Content = mainLayout
                };

            }

        }


        /// <summary>
        /// Keeps the Android entry digits-only. Valid text is copied to the view model. Otherwise
        /// the last character is dropped, which raises TextChanged again with the shorter text.
        /// Example: pasting "1a2" gives "1a", then "1".
        /// </summary>
        private void CustomWavelengthEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;
            // Empty text skips the check and the copy. The two-way binding still carries the
            // cleared text to WavelengthValue.
            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                bool isValid = System.Text.RegularExpressions.Regex.IsMatch(e.NewTextValue, "^[0-9]*$");
                if (isValid)
                {
                    viewModel.CustomWavelength.WavelengthValue = entry.Text;

                }
                else
                {
                    entry.Text = e.NewTextValue.Remove(e.NewTextValue.Length - 1);
                    return;
                }
            }
        }


        /// <summary>
        /// Focusing the entry counts as choosing the custom wavelength: list picks are cleared and
        /// the radio button is checked.
        /// </summary>
        private void CustomWavelengthEntry_Focused(object sender, FocusEventArgs e)
        {
            viewModel.ResetWavelengthList();
            this.customWavelengthRadioButton.Checked = true;
        }

        /// <summary>
        /// Fires on both check and uncheck. Only a check acts: it clears list picks, copies the
        /// current entry text into the view model and moves focus to the entry.
        /// </summary>
        private void CustomWavelengthCheckedChanged(object sender, EventArgs eventArgs)
        {
            var rb = sender as CustomRadioButton;
            if (rb != null && rb.Checked)
            {
                viewModel.ResetWavelengthList();
                viewModel.CustomWavelength.WavelengthValue = this.customWavelengthEntry.Text;
                customWavelengthEntry.Focus();
            }
        }

        /// <summary>
        /// Handles a pick in the Android radio group. The list and the custom value are both
        /// cleared before the item at index is marked and the button text is stored as the
        /// wavelength.
        /// </summary>
        private void CustomWavelengthRadioGroup_CheckedChanged(object sender, int index)
        {
            var rb = sender as CustomRadioButton;
            viewModel.ResetWavelengthList();
            viewModel.ResetCustomWavelength();

            // A sender whose Id is -1 stops after the resets, leaving nothing selected.
            if (rb != null && rb.Id == -1) return;

            viewModel.ManualResultWavelengthList[index].IsSelected = true;
            // When the sender is not a CustomRadioButton, the item is still marked but
            // SetWavelength is not called.
            if (rb == null) return;
            viewModel.SetWavelength(rb.Text);
        }


        /// <summary>
        /// iOS list-cell tap. Tapping a cell that is already selected does nothing. The label text,
        /// bound to WavelengthDisplayName, is what SetWavelength receives.
        /// </summary>
        private void CustomWavelengthItem_Tapped(object sender, EventArgs e)
        {
            var currentCell = (ResultWavelengthCell)sender;
            if (!currentCell.IsSelected)
            {
                viewModel.ResetCustomWavelength();
                viewModel.ResetWavelengthList();
                viewModel.SetWavelength(((Label)currentCell.View).Text);
                currentCell.IsSelected = true;
            }
        }

        /// <summary>
        /// iOS tap on the custom cell. The entry is disabled at rest and again on unfocus, so it is
        /// enabled before focus is requested. List picks are then cleared, but the custom value is
        /// kept.
        /// </summary>
        private void CustomWavelengthViewCellItem_Tapped(object sender, EventArgs e)
        {
            var currentCell = ((CustomWaveLengthCell)sender);
            Entry customEntry = (Entry)currentCell.View;

            currentCell.IsSelected = true;
            customEntry.IsEnabled = true;
            customEntry.Focus();
            viewModel.ResetWavelengthList();
        }


    }
}
