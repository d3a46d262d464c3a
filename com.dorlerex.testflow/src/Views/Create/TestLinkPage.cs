/*
 * Builds the test-type selection view once, with one layout per platform. Every binding uses
 * property names resolved against the inherited binding context. On iOS a three-row grid holds an
 * upper-cased title, a non-scrolling list of test types and a note label. On Android a stack holds
 * the title, a bindable radio group and the same note label. The list binds TestTypeList for its
 * rows and Height for its height. Selecting a row calls ResetTestTypes on the TestLinkViewModel
 * and then marks the chosen TestTypeViewModel as selected.
 */
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNGMobile.App.Converters;
using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views.Create
{
    public class TestLinkPage : ContentView
    {
        public TestLinkPage()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                var frameLayout = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
                frameLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                frameLayout.VerticalOptions = LayoutOptions.FillAndExpand;
                frameLayout.IsVisible = true;
                frameLayout.BackgroundColor = Color.FromHex("#efeff4");

                // A single star-width column spans the full width, and three Auto rows size to the
                // title, the list and the note.
                frameLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                frameLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                frameLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                frameLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // The list supplies its own bindings, template and selection handling.
                var testTypeList = new TestLinkListView { IsVisible = true };

                var testTypeLabelText = Device.RuntimePlatform == Device.iOS
                    ? MobileResources.ResourceTestFlowMobile.TEST_TYPE_TITLE.ToUpper()
                    : MobileResources.ResourceTestFlowMobile.TEST_TYPE_TITLE;

                var testTypeLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    BackgroundColor = Color.Transparent,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.Gray,
                    Text = testTypeLabelText,
                    FontAttributes = FontAttributes.Bold
                };

                var titleLayout = new StackLayout { Orientation = StackOrientation.Vertical };
                titleLayout.BackgroundColor = Color.Transparent;
                titleLayout.Padding = new Thickness(10, 10, 0, 10);
                titleLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                titleLayout.VerticalOptions = LayoutOptions.End;
                titleLayout.Children.Add(testTypeLabel);

                // A white strip behind the list, while the title and note sit on the grid's
                // background.
                var frameLayoutTestTypeList = new StackLayout {Orientation = StackOrientation.Vertical};
                frameLayoutTestTypeList.HorizontalOptions = LayoutOptions.FillAndExpand;
                frameLayoutTestTypeList.VerticalOptions = LayoutOptions.Start;
                frameLayoutTestTypeList.BackgroundColor = Color.White;

                frameLayoutTestTypeList.Children.Add(testTypeList);

                // The note text comes from the binding context, not from the selected row.
                var testTypeDescriptionLabel = CreateTestNodeLabel();

                var descriptionLayout = new StackLayout { Orientation = StackOrientation.Vertical };
                descriptionLayout.BackgroundColor = Color.Transparent;
                descriptionLayout.Padding = new Thickness(10, 10, 0, 10);
                descriptionLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                descriptionLayout.VerticalOptions = LayoutOptions.End;
                descriptionLayout.Children.Add(testTypeDescriptionLabel);

                // Column 0 on every row: title in row 0, list in row 1, note in row 2.
                frameLayout.Children.Add(titleLayout, 0, 0);
                frameLayout.Children.Add(frameLayoutTestTypeList, 0, 1);
                frameLayout.Children.Add(descriptionLayout, 0, 2);

                Content = frameLayout;
            }

            // A separate `if`, so a platform other than iOS or Android gets no content.
            if (Device.RuntimePlatform == Device.Android)
            {
                var testNameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    BackgroundColor = Color.Transparent,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = TestFlowNgMobileApplication.MainForegroundColor(),
                    Text = MobileResources.ResourceTestFlowMobile.TEST_TYPE_TITLE,
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold
                };

                // Built without the length argument used by the identifier page's radio group.
                var testTypeRadioGroup = new BindableRadioGroup<TestTypeViewModel>();
                // The same TestTypeList the iOS list binds to, so both platforms show the same
                // items.
                testTypeRadioGroup.SetBinding(BindableRadioGroup<TestTypeViewModel>.ItemsSourceProperty, "TestTypeList", BindingMode.TwoWay);

                var testTypeDescriptionLabel = CreateTestNodeLabel();

                var frameLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(10, 5, 0, 10)
                };

                frameLayout.Children.Add(testNameLabel);
                frameLayout.Children.Add(testTypeRadioGroup);
                frameLayout.Children.Add(testTypeDescriptionLabel);

                Content = frameLayout;
            }
        }

        /// <summary>
        /// Used by both platforms. Visibility binds to DisplayTestNote and text to NoteText, so the
        /// note shows only when the context sets that flag.
        /// </summary>
        private Label CreateTestNodeLabel()
        {
            var testNodeLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                TextColor = Color.Gray,
                FontSize = 12,
                Margin = new Thickness(5, 0, 5, 0)
            };

            // Bindings by name resolve against whatever context this label inherits.
            testNodeLabel.SetBinding(IsVisibleProperty, new Binding("DisplayTestNote"));
            testNodeLabel.SetBinding(Label.TextProperty, new Binding("NoteText"));

            return testNodeLabel;
        }
    }

    /// <summary>
    /// Shows TestTypeList as fixed rows, with its height taken from the context's Height property
    /// instead of measured content.
    /// </summary>
    internal class TestLinkListView : ListViewWithoutScroll
    {
        internal TestLinkListView()
        {
            this.HasUnevenRows = true;
            this.SeparatorColor = Color.LightGray;
            this.RowHeight = 44;

            this.SetBinding(ItemsSourceProperty, new Binding("TestTypeList"));
            this.SetBinding(HeightRequestProperty, new Binding("Height"));
            
            // Each row is created from TestLinkCell.
            this.ItemTemplate = new DataTemplate(typeof(TestLinkCell));
            this.BackgroundColor = Color.Transparent;
            // Selection marks the model, and the cells reflect it through their two-way IsSelected
            // binding.
            this.ItemSelected += SelectedTestType;
        }

        private void SelectedTestType(object sender, SelectedItemChangedEventArgs args)
        {
            // A cleared selection also raises the event, with a null item; nothing is changed
            // then.
            if (args.SelectedItem == null)
            {
                return;
            }

            // A direct cast, so this requires the context to be a TestLinkViewModel.
            var testLinkViewModel = (TestLinkViewModel)BindingContext;
            // All types are reset before one is marked selected, so a selection replaces the
            // previous one.
            testLinkViewModel.ResetTestTypes();

            var testTypeSelected = (TestTypeViewModel)args.SelectedItem;
            testTypeSelected.IsSelected = true;
        }

        /// <summary>
        /// One row: a label for the display name inside a white horizontal stack.
        /// </summary>
        internal class TestLinkCell : BaseViewCell
        {
            public TestLinkCell()
            {
                var testTypeLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(20, 5, 0, 5),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 16
                };

                testTypeLabel.SetBinding(Label.TextProperty, TestTypeViewModel.PropertyTestTypeDisplayName, BindingMode.TwoWay);
                // The text color comes from IsEditable through EnabledDisabledColorConverter.
                testTypeLabel.SetBinding(Label.TextColorProperty, TestTypeViewModel.PropertyIsEditable, converter: new EnabledDisabledColorConverter());

                var cellFrameLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                cellFrameLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                cellFrameLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
                cellFrameLayout.BackgroundColor = Color.White;

                cellFrameLayout.Children.Add(testTypeLabel);

                // IsSelected is two-way bound, so ResetTestTypes clears the row's state as well.
                this.SetBinding(IsSelectedProperty, TestTypeViewModel.PropertyIsSelected, BindingMode.TwoWay);
                // A one-way binding, so rows for non-editable types are disabled as well as
                // recolored.
                this.SetBinding(IsEnabledProperty, TestTypeViewModel.PropertyIsEditable); 

                View = cellFrameLayout;
            }
        }
    }
}
