/*
 * Builds a platform-specific picker for the test identifier each time the binding context changes,
 * using the TestIdentifierViewModel for predefined names and one custom name. On iOS it builds a
 * TableView with one cell per predefined identifier and one editable custom cell. On Android it
 * builds a bindable radio group plus a radio button paired with an Entry. Each handler first calls
 * ResetPredefinedIdentifiers or ResetCustomIdentifier on the view model. It then sets
 * TestIdentifierType and IsIdentifierTypePredefined, and the two-way IsSelected bindings carry the
 * resets back into the cells and buttons.
 */
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNGMobile.App.Converters;
using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views.Create
{
    public class TestIdentifierPage : ContentView
    {
        /// <summary>
        /// Shared 30-character cap for the Android entry, the Android radio group and the iOS
        /// custom cell's entry.
        /// </summary>
        public const int IdentifierNameMaxLength = 30;

        /// <summary>
        /// Set in OnBindingContextChanged and read by every handler, so no handler can run before a
        /// context arrives.
        /// </summary>
        private TestIdentifierViewModel _viewModel;
        /// <summary>
        /// Created and assigned only in the Android branch; the handlers that read it are wired
        /// only there.
        /// </summary>
        private Entry _customIdentifierEntry;
        private CustomRadioButton _customIdentifer;
        private BindableRadioGroup<IdentifierTypeViewModel> _predefinedIdentifiersRadioGroup;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // An `as` cast: a context of another type leaves this null.
            _viewModel = BindingContext as TestIdentifierViewModel;

            // Runs on every context change and replaces Content, so the controls are rebuilt each
            // time.
            InitializeIdentifierView();
        }

        private void InitializeIdentifierView()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Rows are a fixed 44 units high.
                var tableView = new TableView { RowHeight = 44 };
                var tableRoot = new TableRoot();
                tableView.Root = tableRoot;

                var tableSectionNames = new TableSection();
                tableRoot.Add(tableSectionNames);

                // One cell per predefined item, each bound to its item so the cell's IsSelected
                // follows the item's IsSelected.
                for (var i = 0; i < _viewModel.PredefinedTestIdentifierList.Count; i++)
                {
                    var customTestIdentifierCell = new TestPredefinedIdentifierCell();
                    customTestIdentifierCell.BindingContext = _viewModel.PredefinedTestIdentifierList[i];
                    customTestIdentifierCell.Tapped += IdentifierItem_Tapped;
                    tableSectionNames.Add(customTestIdentifierCell);
                }

                // The custom identifier goes in its own section after the predefined names.
                var tableSectionCustomIdentifiers = new TableSection();
                var customCell = new CustomTestIdentifierCell();
                customCell.BindingContext = _viewModel.CustomTestIdentifier;
                customCell.Tapped += CustomIdentifierItem_Tapped;
                tableSectionCustomIdentifiers.Add(customCell);
                tableRoot.Add(tableSectionCustomIdentifiers);

                Content = tableView;
            }

            // A separate `if`, not an `else`: on a platform other than iOS or Android, neither
            // branch runs and Content stays unset.
            if (Device.RuntimePlatform == Device.Android)
            {
                _predefinedIdentifiersRadioGroup = new BindableRadioGroup<IdentifierTypeViewModel>(IdentifierNameMaxLength);
                // The binding path is resolved against the inherited binding context, which is the
                // view model's predefined list.
                _predefinedIdentifiersRadioGroup.SetBinding(BindableRadioGroup<IdentifierTypeViewModel>.ItemsSourceProperty, TestIdentifierViewModel.PropertyPredefinedTestIdentifierList, BindingMode.TwoWay);
                _predefinedIdentifiersRadioGroup.CheckedChanged += PredefinedIdentifiersRadioGroup_CheckedChanged;

                var customIdentifierSeparator = new BoxView
                {
                    HeightRequest = 1,
                    BackgroundColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };

                var customIdentifierLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.White,
                };

                _customIdentifer = new CustomRadioButton();
                _customIdentifer.BindingContext = _viewModel.CustomTestIdentifier;
                _customIdentifer.CheckedChanged += CustomIdentifierCheckedChanged;
                // Two-way binding to the custom identifier's IsSelected, so ResetCustomIdentifier
                // in the view model unchecks this button.
                _customIdentifer.SetBinding(CustomRadioButton.CheckedProperty, IdentifierTypeViewModel.PropertyIsSelected, BindingMode.TwoWay);

                _customIdentifierEntry = new Entry
                {
                    FontSize = 14,
                    MaxLength = IdentifierNameMaxLength,
                    WidthRequest = 220
                };
                _customIdentifierEntry.SetBinding(Entry.TextProperty, IdentifierTypeViewModel.PropertyIdentifierName, BindingMode.TwoWay);
                _customIdentifierEntry.BindingContext = _viewModel.CustomTestIdentifier;
                // Focusing the text box alone selects the custom option, without tapping the radio
                // button.
                _customIdentifierEntry.Focused += CustomIdentifierEntry_Focused;

                customIdentifierLayout.Children.Add(_customIdentifer);
                customIdentifierLayout.Children.Add(_customIdentifierEntry);

                var predefinedIdentifierLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.White,
                };

                predefinedIdentifierLayout.Children.Add(_predefinedIdentifiersRadioGroup);
                predefinedIdentifierLayout.Children.Add(customIdentifierSeparator);
                predefinedIdentifierLayout.Children.Add(customIdentifierLayout);

                var scrollView = new ScrollView() {Content = predefinedIdentifierLayout};

                Content = scrollView;
            }
        }

        /// <summary>
        /// Clears the predefined choices and wipes the placeholder resource text so the user starts
        /// from empty. Setting Checked then raises CheckedChanged, which marks the identifier as
        /// custom and focuses this entry.
        /// </summary>
        private void CustomIdentifierEntry_Focused(object sender, FocusEventArgs e)
        {            
            _viewModel.ResetPredefinedIdentifiers();

            if (_customIdentifierEntry.Text.Equals(MobileResources.ResourceTestFlowMobile.CUSTOM_TEST_IDENTIFIER))
            {
                _customIdentifierEntry.Text = string.Empty;
            }

            _customIdentifer.Checked = true;
        }

        private void CustomIdentifierCheckedChanged(object sender, System.EventArgs eventArgs)
        {
            var customIdentifierRadioButton = sender as CustomRadioButton;
            // Reacts only to checking; unchecking, as when a reset clears IsSelected, does
            // nothing.
            if (customIdentifierRadioButton != null && customIdentifierRadioButton.Checked)
            {
                _viewModel.ResetPredefinedIdentifiers();
                _viewModel.IsIdentifierTypePredefined = false;
                _customIdentifierEntry.Focus();
            }
        }

        private void PredefinedIdentifiersRadioGroup_CheckedChanged(object sender, int e)
        {            
            var customIdentifierRadioButton = sender as CustomRadioButton;
            // The custom identifier is cleared for every change in the group, including the id -1
            // case below.
            _viewModel.ResetCustomIdentifier();

            // A button whose Id is -1 leaves TestIdentifierType and the predefined flag unchanged.
            // If the sender is not a CustomRadioButton, the type becomes null through the `?.`.
            if ((customIdentifierRadioButton == null) || (customIdentifierRadioButton.Id != -1))
            {
                _viewModel.TestIdentifierType = customIdentifierRadioButton?.Text;
                _viewModel.IsIdentifierTypePredefined = true;
            }
        }

        /// <summary>
        /// iOS tap on a predefined row. Tapping the row that is already selected does nothing.
        /// Otherwise both kinds of selection are cleared, the label text becomes the type, and the
        /// cell is marked selected, which writes back to the item.
        /// </summary>
        private void IdentifierItem_Tapped(object sender, System.EventArgs e)
        {
            var selectedPredefinedIdentifier = (TestPredefinedIdentifierCell)sender;

            if (!selectedPredefinedIdentifier.IsSelected)
            {
                _viewModel.ResetCustomIdentifier();
                _viewModel.ResetPredefinedIdentifiers();
                // The cell's View is the Label built in TestPredefinedIdentifierCell, bound to
                // IdentifierName.
                _viewModel.TestIdentifierType = (selectedPredefinedIdentifier.View as Label).Text;
                _viewModel.IsIdentifierTypePredefined = true;
                selectedPredefinedIdentifier.IsSelected = true;
            }
        }

        /// <summary>
        /// iOS tap on the custom row. It clears the placeholder text, then enables and focuses the
        /// entry, which starts disabled. The predefined items are reset after the cell is marked
        /// selected.
        /// </summary>
        private void CustomIdentifierItem_Tapped(object sender, System.EventArgs e)
        {
            var selectedCustomIdentifier = (CustomTestIdentifierCell)sender;
            var customTestIdentifierEntry = selectedCustomIdentifier.View as Entry;

            if (customTestIdentifierEntry.Text.Equals(MobileResources.ResourceTestFlowMobile.CUSTOM_TEST_IDENTIFIER))
            {
                customTestIdentifierEntry.Text = string.Empty;
            }

            selectedCustomIdentifier.IsSelected = true;
            _viewModel.IsIdentifierTypePredefined = false;
            customTestIdentifierEntry.IsEnabled = true;
            customTestIdentifierEntry.Focus();

            _viewModel.ResetPredefinedIdentifiers();
        }
    }

    /// <summary>
    /// Read-only row whose label shows IdentifierName and whose IsSelected is two-way bound to the
    /// item.
    /// </summary>
    internal class TestPredefinedIdentifierCell : BaseViewCell
    {
        internal TestPredefinedIdentifierCell()
        {
            SetViewCellForIos();
        }

        private void SetViewCellForIos()
        {
            var testPredefinedIdentifierLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 16
            };
            testPredefinedIdentifierLabel.SetBinding(Label.TextProperty, IdentifierTypeViewModel.PropertyIdentifierName);
            this.SetBinding(IsSelectedProperty, IdentifierTypeViewModel.PropertyIsSelected, BindingMode.TwoWay);
            View = testPredefinedIdentifierLabel;
        }
    }

    internal class CustomTestIdentifierCell : BaseViewCell
    {
        private EntryControl customIdentifierEntry;

        internal CustomTestIdentifierCell()
        {
            // Starts disabled. It is enabled only by CustomIdentifierItem_Tapped and disabled
            // again when it loses focus.
            customIdentifierEntry = new EntryControl { HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(20, 0, 0, 0), WidthRequest = 220, FontSize=16, MaxLength = TestIdentifierPage.IdentifierNameMaxLength, IsEnabled = false };
            customIdentifierEntry.Unfocused += CustomIdentifierEntry_Unfocused;
            customIdentifierEntry.SetBinding(Entry.TextProperty, IdentifierTypeViewModel.PropertyIdentifierName, BindingMode.TwoWay);
            View = customIdentifierEntry;
            this.SetBinding(IsSelectedProperty, IdentifierTypeViewModel.PropertyIsSelected, BindingMode.TwoWay);
        }

        /// <summary>
        /// Turns the entry off after editing, so it can be edited again only through another tap on
        /// the row.
        /// </summary>
        private void CustomIdentifierEntry_Unfocused(object sender, FocusEventArgs e)
        {
            customIdentifierEntry.IsEnabled = false;
        }
    }
}
