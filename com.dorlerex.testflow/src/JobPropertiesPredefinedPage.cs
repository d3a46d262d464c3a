/*
 * Builds a platform-specific picker for a job property's predefined values and rebuilds it each
 * time the binding context changes to a JobPropertiesPredefinedViewModel. On iOS it is a form
 * table with one tappable cell per list item, plus a separate custom-value cell. On Android it is
 * a radio group bound to the list, plus a radio button and an entry for a custom value. The
 * custom-value controls exist only when the selected property has IsEditEnable set. The selection
 * handlers clear the previous choice through ResetValue (and ResetCustomValue when a listed item
 * is picked), then mark the new item and write its text into PredefinedValue.
 */
using System;
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App
{
    public class JobPropertiesPredefinedPage : ContentView
    {
		/// <summary>
		/// Limits the Android custom entry and the entry of CustomValueCell.
		/// </summary>
		public const int CustomEntryMaxLength = 256;

        /// <summary>
        /// Binding context cast to the page's view model; InitializeValueView and every handler
        /// read it, so it must be assigned before the view is built.
        /// </summary>
        private JobPropertiesPredefinedViewModel viewModel;

        /// <summary>
        /// Android-only controls, created only in the IsEditEnable branch; the custom-value
        /// handlers that read them are attached only there, so on iOS they stay unset.
        /// </summary>
        private CustomRadioButton _customPredefinedRadioButton;
        private BindableRadioGroup<PredefinedViewModel> _predefinedValueRadioGroup;
        private Entry _customPredefinedValueEntry;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            viewModel = (BindingContext as JobPropertiesPredefinedViewModel);
            // The whole content is rebuilt on every context change, so handlers and controls from
            // an earlier context are replaced rather than updated.
            InitializeValueView();
        }

        private void InitializeValueView()
        {
            // The two platforms are tested separately; on any other platform Content is left as it
            // was.
            if(Device.RuntimePlatform == Device.iOS)
            {
                var table = new ExtendedTableView() 
                {
                    Intent = TableIntent.Form,
                    HasUnevenRows = true,
                    RowHeight = 44,
                };
                var root = new TableRoot();

                table.Root = root;

                var section = new TableSection();
                root.Add(section);

                // Each cell gets its own list item as binding context, so the cell's two-way
                // IsSelected binding follows that item.
                for (int i = 0; i < viewModel.PredefinedList.Count; i++)
                {
                    var customViewCell = new PredefinedValueCell();
                    customViewCell.BindingContext = viewModel.PredefinedList[i];
                    customViewCell.Tapped += ValueItem_Tapped;
                    section.Add(customViewCell);
                }

                // The custom cell goes into its own section so it is shown apart from the listed
                // values.
                if (viewModel.SelectedPredefinedProperty.IsEditEnable)
                {
                    var customValueSection = new TableSection();

                    var customValueViewCell = new CustomValueCell();
                    customValueViewCell.BindingContext = viewModel.CustomPredefinedValue;
                    customValueViewCell.Tapped += CustomValueItem_Tapped;
                    customValueSection.Add(customValueViewCell);

                    root.Add(customValueSection);
                }

                this.Content = table;
            }
            if (Device.RuntimePlatform == Device.Android)
            {
                _predefinedValueRadioGroup = new BindableRadioGroup<PredefinedViewModel>(0);
                // The path is resolved against the BindingContext this view passes down to its
                // children, so the group shows the view model's PredefinedList.
                _predefinedValueRadioGroup.SetBinding(BindableRadioGroup<PredefinedViewModel>.ItemsSourceProperty, new Binding(nameof(viewModel.PredefinedList), BindingMode.TwoWay));
                _predefinedValueRadioGroup.CheckedChanged += PredefinedValueRadioGroup_CheckedChanged;
                _predefinedValueRadioGroup.IsEnabled = true;

                var stackRadioLayout = new StackLayout() { Orientation = StackOrientation.Vertical };
                stackRadioLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                stackRadioLayout.VerticalOptions = LayoutOptions.Start;
                stackRadioLayout.BackgroundColor = Color.White;
                stackRadioLayout.Children.Add(_predefinedValueRadioGroup);

                if (viewModel.SelectedPredefinedProperty.IsEditEnable)
                {
                    var lineDelimiter = new BoxView { HeightRequest = 1, BackgroundColor = Color.Black, HorizontalOptions = LayoutOptions.FillAndExpand };
                    lineDelimiter.BindingContext = viewModel.CustomPredefinedValue;

                    _customPredefinedRadioButton = new CustomRadioButton();
                    _customPredefinedRadioButton.BindingContext = viewModel.CustomPredefinedValue;
                    _customPredefinedRadioButton.CheckedChanged += CustomValueCheckedChanged;
                    // Checked follows CustomPredefinedValue.IsSelected in both directions, so
                    // changing that flag in the view model also toggles this button.
                    _customPredefinedRadioButton.SetBinding(CustomRadioButton.CheckedProperty, new Binding(nameof(viewModel.CustomPredefinedValue.IsSelected), BindingMode.TwoWay));

                    _customPredefinedValueEntry = new Entry();
                    _customPredefinedValueEntry.Placeholder = Ralsanex.TestFlowNGMobile.MobileResources.ResourceTestFlowMobile.CUSTOM_PREDEFINED_VALUE;
                    _customPredefinedValueEntry.FontSize = 14;
                    _customPredefinedValueEntry.MaxLength = CustomEntryMaxLength;
                    _customPredefinedValueEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
                    // The entry text is bound two-way to the custom item's DisplayName, and
                    // MaxLength caps it at 256 characters.
                    _customPredefinedValueEntry.SetBinding(Entry.TextProperty, new Binding(nameof(viewModel.CustomPredefinedValue.DisplayName), BindingMode.TwoWay));
                    _customPredefinedValueEntry.BindingContext = viewModel.CustomPredefinedValue;
                    _customPredefinedValueEntry.Focused += CustomValueEntry_Focused;
                    _customPredefinedValueEntry.TextChanged += CustomValue_TextChanged;

                    var stackCustomLayout = new StackLayout() { Orientation = StackOrientation.Horizontal };
                    stackCustomLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                    stackCustomLayout.VerticalOptions = LayoutOptions.Start;
                    stackCustomLayout.BackgroundColor = Color.White;
                    stackCustomLayout.Children.Add(_customPredefinedRadioButton);
                    stackCustomLayout.Children.Add(_customPredefinedValueEntry);

                    stackRadioLayout.Children.Add(lineDelimiter);
                    stackRadioLayout.Children.Add(stackCustomLayout);
                }

                var scrollView = new ScrollView()
                {
                    Content = stackRadioLayout
                };
                Content = scrollView;
            }
        }

        /// <summary>
        /// Runs on every keystroke, so PredefinedValue always mirrors the entry text, even when the
        /// custom radio button is not checked.
        /// </summary>
        private void CustomValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry) sender;
            viewModel.PredefinedValue = entry.Text;
        }

        /// <summary>
        /// Focusing the entry selects the custom option: the listed selection is cleared and
        /// checking the button raises CustomValueCheckedChanged.
        /// </summary>
        private void CustomValueEntry_Focused(object sender, FocusEventArgs e)
        {
            viewModel.ResetValue();
            _customPredefinedRadioButton.Checked = true;
        }

        private void CustomValueCheckedChanged(object sender, EventArgs eventArgs)
        {
            var radioButton = sender as CustomRadioButton;
            // Only a change to checked is handled; unchecking the custom button leaves the view
            // model untouched.
            if (radioButton != null && radioButton.Checked)
            {
                viewModel.ResetValue();
                // Null or empty entry text becomes string.Empty, so PredefinedValue is never null
                // on this path.
                viewModel.PredefinedValue = string.IsNullOrEmpty(_customPredefinedValueEntry.Text) ? string.Empty : _customPredefinedValueEntry.Text;
                _customPredefinedValueEntry.Focus();
            }
        }

        private void PredefinedValueRadioGroup_CheckedChanged(object sender, int index)
        {
            var radioButton = sender as CustomRadioButton;
            viewModel.ResetValue();
            viewModel.ResetCustomValue();
            // A CustomRadioButton sender with Id -1 only clears both selections. Otherwise the
            // item at index is marked selected and the button text becomes the value, which is
            // null when the sender is not a CustomRadioButton.
            if (radioButton == null || radioButton.Id != -1)
            {
                viewModel.PredefinedList[index].IsSelected = true;
                viewModel.PredefinedValue = radioButton?.Text;
            }
        }

        private void ValueItem_Tapped(object sender, EventArgs e)
        {
            PredefinedValueCell viewCell = (PredefinedValueCell)sender;

            // Tapping a cell that is already selected does nothing, so the current value is not
            // reset.
            if (!viewCell.IsSelected)
            {
                viewModel.ResetValue();
                viewModel.ResetCustomValue();
                // The text is read from the cell's label, which is bound to the item's
                // DisplayName.
                viewModel.PredefinedValue = ((Label)viewCell.View).Text;
                viewCell.IsSelected = true;
            }
        }

        /// <summary>
        /// Only the listed selection is cleared here; the custom cell is marked selected, and its
        /// View must be an Entry, which is enabled and focused for typing.
        /// </summary>
        private void CustomValueItem_Tapped(object sender, EventArgs e)
        {
            CustomValueCell viewCell = (CustomValueCell)sender;
            var predefinedValue = viewCell.BindingContext as PredefinedViewModel;
            viewModel.ResetValue();
            Entry entry = (Entry)viewCell.View;
            viewCell.IsSelected = true;
            entry.IsEnabled = true;
            entry.Focus();
        }
    }
}
