namespace Ralsanex.TestFlow.Plugin.Opm.Views.ManualResult
{
    using Ralsanex.Mvvm;
    using Ralsanex.TestFlow.Plugin.Opm.ViewModels.ManualResult;
    using Ralsanex.TestFlow.Plugin.Opm.Views.Controls;
    using Ralsanex.TestFlow.Plugin.Opm.Views.Converter;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    ///     The manual result view.
    /// </summary>
    public partial class ManualResultView : ContentView
    {
        /// <summary>
        ///     Builds the layout of the view.
        /// </summary>
        private void InitializeComponent()
        {
            var isIos = Device.RuntimePlatform == Device.iOS;
            var isAndroid = Device.RuntimePlatform == Device.Android;

            CurrentView = this;
            if (StyleId == null)
            {
                StyleId = "CurrentView";
            }

            var resources = new ResourceDictionary
            {
                { "sectionHeaderColor", Color.FromHex("#6D6D72") },
                { "cellTextColor", Color.FromHex("#000000") },
                { "cellDetailColor", Color.FromHex("#999999") },
                { "addValueColor", Color.FromHex("#00AEEF") },
                { "ResultTypeConverter", new ManualResultTypeConverter() },
                { "ResultVerdictConverter", new ManualResultVerdictConverter() },
                { "ResultWavelengthConverter", new ManualResultWavelengthConverter() },
                { "ResultWavelengthVisibilityConverter", new ManualResultTypeVisibilityConverter() }
            };

            var disclosureImageStyle = new Style(typeof(Image));
            disclosureImageStyle.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("ic_manualresult_disclosure.png") });
            disclosureImageStyle.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = isIos });
            disclosureImageStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            disclosureImageStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });
            resources.Add("disclosureImage", disclosureImageStyle);

            Resources = resources;

            var sectionHeaderColor = (Color)resources["sectionHeaderColor"];
            var cellTextColor = (Color)resources["cellTextColor"];
            var cellDetailColor = (Color)resources["cellDetailColor"];
            var addValueColor = (Color)resources["addValueColor"];

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 10d
            };
            if (isIos)
            {
                grid.Padding = new Thickness(0, 0, 0, 0);
                grid.BackgroundColor = Color.FromHex("#f2f2f7");
            }

            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Information section with the result type cell.
            cellResultType = new TextCellExtended
            {
                TextColor = cellTextColor,
                DetailColor = cellDetailColor
            };
            cellResultType.StyleId = "cellResultType";
            cellResultType.SetBinding(TextCell.DetailProperty, new Binding("ResultType", converter: (IValueConverter)resources["ResultTypeConverter"]));
            cellResultType.SetValue(TextCellExtended.ShowDisclosureProperty, true);
            cellResultType.SetBinding(TextCell.CommandProperty, new Binding("TypeViewCommand"));

            SectionInformation = new TableSection();
            if (isIos)
            {
                SectionInformation.TextColor = sectionHeaderColor;
            }

            SectionInformation.Add(cellResultType);

            var tableView = new ManualResultTableView
            {
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 100d,
                HasUnevenRows = false,
                Intent = TableIntent.Form,
                Root = new TableRoot { SectionInformation }
            };
            grid.Children.Add(tableView);

            // Readings list.
            ReadingListView = new ListView
            {
                SeparatorColor = Color.LightGray,
                HasUnevenRows = true
            };
            ReadingListView.StyleId = "ReadingListView";
            if (isAndroid)
            {
                ReadingListView.Margin = new Thickness(15, 0);
                ReadingListView.BackgroundColor = Color.White;
            }
            else if (isIos)
            {
                ReadingListView.BackgroundColor = Color.Transparent;
            }

            Grid.SetRow(ReadingListView, 1);
            ReadingListView.SetBinding(ListView.ItemsSourceProperty, new Binding("ManualResultModelCollection", BindingMode.TwoWay));

            SectionResult = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            SectionResult.StyleId = "SectionResult";
            if (isIos)
            {
                SectionResult.Padding = new Thickness(15, 20, 0, 5);
                SectionResult.TextColor = sectionHeaderColor;
                SectionResult.BackgroundColor = Color.FromHex("#f2f2f7");
            }
            else if (isAndroid)
            {
                SectionResult.TextColor = addValueColor;
            }

            ReadingListView.Header = SectionResult;

            addValue = new Label
            {
                TextColor = addValueColor,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            addValue.StyleId = "addValue";
            if (isAndroid)
            {
                addValue.FontAttributes = FontAttributes.Bold;
                addValue.Padding = new Thickness(0, 20, 0, 20);
            }
            else if (isIos)
            {
                addValue.Padding = new Thickness(15, 20, 0, 20);
                addValue.BackgroundColor = Color.FromHex("#ffffff");
            }

            var addValueTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            addValueTap.Tapped += AddValueTapGesture;
            addValue.GestureRecognizers.Add(addValueTap);

            ReadingListView.Footer = addValue;

            grid.Children.Add(ReadingListView);

            Content = grid;
            InitializeNamesAndTemplate();
        }
    }
}
