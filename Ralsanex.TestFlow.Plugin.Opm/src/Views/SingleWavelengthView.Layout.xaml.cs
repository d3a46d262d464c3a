using System.Reflection;
using Ralsanex.TestFlow.Plugin.Opm.Extensions;
using Ralsanex.TestFlow.Plugin.Opm.Views.Controls;
using Ralsanex.TestFlow.Plugin.Opm.Views.Converter;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    public partial class SingleWavelengthView : ContentView
    {
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent()
        {
            var query = new Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery
            {
                AssemblyName = typeof(SingleWavelengthView).GetTypeInfo().Assembly.GetName(),
                ResourcePath = "Views/SingleWavelengthView.xaml",
                Instance = this
            };
            if (Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(query))
            {
                __InitComponentRuntime();
                return;
            }
            if (Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null
                && Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(GetType()) != null)
            {
                __InitComponentRuntime();
                return;
            }

            var unitMargin = new Thickness(0, 15, 0, 0);
            var timeStampMargin = new Thickness(0, 0, 15, 2.5);
            var iconMargin = new Thickness(0, 0, 17, 0);
            var gridRowHeight = new OnPlatform<GridLength>
            {
                iOS = new GridLength(58),
                Android = new GridLength(64)
            };
            var timestampToDetailConverter = new TimestampToDetailConverter();
            var verdictToIconConverter = new VerdictToIconConverterForResultPage();
            var verdictToColorConverter = new VerdictToColorConverter();
            var verdictToTextConverter = new VerdictToTextConverter();
            var booleanConverter = new InverseBooleanConverter();
            var stringToBooleanConverter = new StringToBooleanConverter();
            var fontConverter = new SingleWavelengthFontConverter();
            var minMaxKindToStringConverter = new MinMaxKindToStringConverter();

            var verdictLabel = new LabelAutoSize();

            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("SingleWavelengthsView", this);
            if (StyleId == null)
            {
                StyleId = "SingleWavelengthsView";
            }
            nameScope.RegisterName("VerdictLabel", verdictLabel);
            if (verdictLabel.StyleId == null)
            {
                verdictLabel.StyleId = "VerdictLabel";
            }
            SingleWavelengthsView = this;
            VerdictLabel = verdictLabel;

            Resources = new ResourceDictionary
            {
                { "UnitMargin", unitMargin },
                { "TimeStampMargin", timeStampMargin },
                { "IconMargin", iconMargin },
                { "GridRowHeight", gridRowHeight },
                { "TimestampToDetailConverter", timestampToDetailConverter },
                { "VerdictToIconConverter", verdictToIconConverter },
                { "VerdictToColorConverter", verdictToColorConverter },
                { "VerdictToTextConverter", verdictToTextConverter },
                { "BooleanConverter", booleanConverter },
                { "StringToBooleanConverter", stringToBooleanConverter },
                { "FontConverter", fontConverter },
                { "MinMaxKindToStringConverter", minMaxKindToStringConverter }
            };

            var rootLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = new Color(1, 1, 1, 1)
            };

            var overallWrapper = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Verdict header
            var verdictKindLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 0, 10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            verdictKindLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsGlobalVerdictUnknown", converter: booleanConverter));

            verdictKindLayout.Children.Add(new ContentView { WidthRequest = 48 });

            verdictLabel.SetBinding(Label.TextProperty, new Binding("TestRecordVerdict", converter: verdictToTextConverter));
            verdictLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            verdictLabel.HorizontalTextAlignment = TextAlignment.Center;
            verdictLabel.FontSize = 30;
            verdictLabel.FontFamily = "Roboto";
            verdictLabel.FontAttributes = FontAttributes.Bold;
            verdictLabel.SetBinding(Label.TextColorProperty, new Binding("TestRecordVerdict", converter: verdictToColorConverter, converterParameter: "VerdictColor"));
            verdictKindLayout.Children.Add(verdictLabel);

            var verdictImage = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 5, 0)
            };
            verdictImage.SetBinding(Image.SourceProperty, new Binding("TestRecordVerdict", converter: verdictToIconConverter));
            verdictKindLayout.Children.Add(verdictImage);
            overallWrapper.Children.Add(verdictKindLayout);

            var verdictBar = new BoxView
            {
                HeightRequest = 6,
                Margin = new Thickness(10, 0, 10, 0),
                VerticalOptions = LayoutOptions.Fill
            };
            verdictBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsGlobalVerdictUnknown", converter: booleanConverter));
            verdictBar.SetBinding(BoxView.ColorProperty, new Binding("TestRecordVerdict", converter: verdictToColorConverter, converterParameter: "VerdictColor"));
            overallWrapper.Children.Add(verdictBar);

            // Measured value
            var valueLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var valueLabel = new LabelAutoSize
            {
                Margin = new Thickness(15, 0, 0, 0),
                FontFamily = "Roboto",
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            valueLabel.SetBinding(Label.TextProperty, new Binding("Value"));
            valueLabel.SetBinding(Label.FontSizeProperty, new Binding("Value", converter: fontConverter));
            valueLabel.SetBinding(Label.TextColorProperty, new Binding("ValueVerdict", converter: verdictToColorConverter, converterParameter: "VerdictColorBlackForPass"));
            valueLayout.Children.Add(valueLabel);

            var unitLabel = new LabelAutoSize
            {
                Margin = new Thickness(5, 0, 15, 11),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            unitLabel.SetBinding(Label.TextProperty, new Binding("Unit"));
            var unitFontSize = new FontSizeExtension { Source = "Micro3x" };
            unitLabel.FontSize = (double)((Xamarin.Forms.Xaml.IMarkupExtension)unitFontSize).ProvideValue(null);
            unitLabel.FontFamily = "Roboto";
            valueLayout.Children.Add(unitLabel);

            overallWrapper.Children.Add(valueLayout);
            rootLayout.Children.Add(overallWrapper);

            // Bottom section
            var bottomLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Spacing = 0
            };

            var referencePowerLabel = new Label
            {
                FontSize = 20,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(20, 0, 0, 15)
            };
            referencePowerLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReferencePowerNotInRange", converter: stringToBooleanConverter));
            referencePowerLabel.SetBinding(Label.TextProperty, new Binding("ReferencePowerNotInRange"));
            referencePowerLabel.SetBinding(Label.TextColorProperty, new Binding("TestRecordVerdict", converter: verdictToColorConverter, converterParameter: "VerdictColorBlackForPass"));
            bottomLayout.Children.Add(referencePowerLabel);

            var modulationLabel = new Label
            {
                FontSize = 20,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(20, 0, 0, 15)
            };
            modulationLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Modulation", converter: stringToBooleanConverter));
            modulationLabel.SetBinding(Label.TextProperty, new Binding("Modulation"));
            bottomLayout.Children.Add(modulationLabel);

            // Min/max results
            var minMaxGrid = new Grid
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0
            };
            minMaxGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsMinMaxResultAvailable"));
            minMaxGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            minMaxGrid.RowDefinitions.Add(new RowDefinition { Height = gridRowHeight });
            minMaxGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            minMaxGrid.RowDefinitions.Add(new RowDefinition { Height = gridRowHeight });
            minMaxGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            minMaxGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            minMaxGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            minMaxGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            minMaxGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            minMaxGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var topLine = new BoxView
            {
                HeightRequest = 1,
                Color = new Color(0.6, 0.6, 0.6, 1),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(topLine, 0);
            Grid.SetColumnSpan(topLine, 5);
            Grid.SetColumn(topLine, 0);
            minMaxGrid.Children.Add(topLine);

            // Max row
            var maxKindBackground = new StackLayout
            {
                BackgroundColor = new Color(0, 0.4117647111415863, 0.6666666865348816, 1)
            };
            Grid.SetRow(maxKindBackground, 1);
            Grid.SetColumn(maxKindBackground, 0);
            minMaxGrid.Children.Add(maxKindBackground);

            var maxResultKind = new LabelAutoSize
            {
                TextColor = new Color(1, 1, 1, 1),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 28
            };
            maxResultKind.SetBinding(Label.TextProperty, new Binding("MaxResult.Kind", converter: minMaxKindToStringConverter));
            Grid.SetRow(maxResultKind, 1);
            Grid.SetColumn(maxResultKind, 0);
            minMaxGrid.Children.Add(maxResultKind);

            var maxResultValueWrapper = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 15, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(maxResultValueWrapper, 1);
            Grid.SetColumn(maxResultValueWrapper, 1);
            Grid.SetColumnSpan(maxResultValueWrapper, 3);

            var maxResultValue = new LabelAutoSize
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                FontSize = 35,
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            maxResultValue.SetBinding(Label.TextProperty, new Binding("MaxResult.Value"));
            maxResultValue.SetBinding(Label.TextColorProperty, new Binding("MaxResult.Verdict", converter: verdictToColorConverter, converterParameter: "VerdictColorBlackForPass"));
            maxResultValueWrapper.Children.Add(maxResultValue);

            var maxResultUnit = new LabelAutoSize
            {
                TextColor = new Color(0, 0, 0, 1),
                Margin = unitMargin,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = 17
            };
            maxResultUnit.SetBinding(Label.TextProperty, new Binding("MaxResult.Unit"));
            maxResultUnit.SetBinding(VisualElement.IsVisibleProperty, new Binding("MaxResult.Unit", converter: stringToBooleanConverter));
            maxResultValueWrapper.Children.Add(maxResultUnit);
            minMaxGrid.Children.Add(maxResultValueWrapper);

            var maxResultTimeStamp = new LabelAutoSize
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = new Color(0.29411765933036804, 0.30588236451148987, 0.3176470696926117, 1),
                Margin = timeStampMargin,
                VerticalOptions = LayoutOptions.EndAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = 14
            };
            maxResultTimeStamp.SetBinding(Label.TextProperty, new Binding("MaxResult.DateTime", converter: timestampToDetailConverter));
            Grid.SetRow(maxResultTimeStamp, 1);
            Grid.SetColumn(maxResultTimeStamp, 1);
            Grid.SetColumnSpan(maxResultTimeStamp, 3);
            minMaxGrid.Children.Add(maxResultTimeStamp);

            var maxResultIcon = new Image
            {
                Margin = iconMargin,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            maxResultIcon.SetBinding(Image.SourceProperty, new Binding("MaxResult.Verdict", converter: verdictToIconConverter));
            Grid.SetRow(maxResultIcon, 1);
            Grid.SetColumn(maxResultIcon, 4);
            minMaxGrid.Children.Add(maxResultIcon);

            var maxBottomLine = new BoxView
            {
                HeightRequest = 1,
                Color = new Color(0.6, 0.6, 0.6, 1),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(maxBottomLine, 2);
            Grid.SetColumnSpan(maxBottomLine, 5);
            Grid.SetColumn(maxBottomLine, 0);
            minMaxGrid.Children.Add(maxBottomLine);

            // Min row
            var minKindBackground = new StackLayout
            {
                BackgroundColor = new Color(0, 0.4117647111415863, 0.6666666865348816, 1)
            };
            Grid.SetRow(minKindBackground, 3);
            Grid.SetColumn(minKindBackground, 0);
            minMaxGrid.Children.Add(minKindBackground);

            var minResultKind = new LabelAutoSize
            {
                TextColor = new Color(1, 1, 1, 1),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 28
            };
            minResultKind.SetBinding(Label.TextProperty, new Binding("MinResult.Kind", converter: minMaxKindToStringConverter));
            Grid.SetRow(minResultKind, 3);
            Grid.SetColumn(minResultKind, 0);
            minMaxGrid.Children.Add(minResultKind);

            var minResultValueWrapper = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 15, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(minResultValueWrapper, 3);
            Grid.SetColumn(minResultValueWrapper, 1);
            Grid.SetColumnSpan(minResultValueWrapper, 3);

            var minResultValue = new LabelAutoSize
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                FontSize = 35,
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            minResultValue.SetBinding(Label.TextProperty, new Binding("MinResult.Value"));
            minResultValue.SetBinding(Label.TextColorProperty, new Binding("MinResult.Verdict", converter: verdictToColorConverter, converterParameter: "VerdictColorBlackForPass"));
            minResultValueWrapper.Children.Add(minResultValue);

            var minResultUnit = new LabelAutoSize
            {
                TextColor = new Color(0, 0, 0, 1),
                Margin = unitMargin,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = 17
            };
            minResultUnit.SetBinding(Label.TextProperty, new Binding("MinResult.Unit"));
            minResultUnit.SetBinding(VisualElement.IsVisibleProperty, new Binding("MinResult.Unit", converter: stringToBooleanConverter));
            minResultValueWrapper.Children.Add(minResultUnit);
            minMaxGrid.Children.Add(minResultValueWrapper);

            var minResultTimeStamp = new LabelAutoSize
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = new Color(0.29411765933036804, 0.30588236451148987, 0.3176470696926117, 1),
                Margin = timeStampMargin,
                VerticalOptions = LayoutOptions.EndAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = 14
            };
            minResultTimeStamp.SetBinding(Label.TextProperty, new Binding("MinResult.DateTime", converter: timestampToDetailConverter));
            Grid.SetRow(minResultTimeStamp, 3);
            Grid.SetColumn(minResultTimeStamp, 1);
            Grid.SetColumnSpan(minResultTimeStamp, 3);
            minMaxGrid.Children.Add(minResultTimeStamp);

            var minResultIcon = new Image
            {
                Margin = iconMargin,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            minResultIcon.SetBinding(Image.SourceProperty, new Binding("MinResult.Verdict", converter: verdictToIconConverter));
            Grid.SetRow(minResultIcon, 3);
            Grid.SetColumn(minResultIcon, 4);
            minMaxGrid.Children.Add(minResultIcon);

            var minBottomLine = new BoxView
            {
                HeightRequest = 1,
                Color = new Color(0.6, 0.6, 0.6, 1),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(minBottomLine, 4);
            Grid.SetColumnSpan(minBottomLine, 5);
            Grid.SetColumn(minBottomLine, 0);
            minMaxGrid.Children.Add(minBottomLine);

            bottomLayout.Children.Add(minMaxGrid);

            // Reference and threshold panels
            var referenceView = new SingleWavelengthReferenceView
            {
                VerticalOptions = LayoutOptions.End
            };
            referenceView.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsReferenceViewVisible", source: this));
            bottomLayout.Children.Add(referenceView);

            var thresholdView = new SingleWavelengthThresholdView
            {
                VerticalOptions = LayoutOptions.End
            };
            thresholdView.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsThresholdApplied", source: this));
            bottomLayout.Children.Add(thresholdView);

            rootLayout.Children.Add(bottomLayout);
            Content = rootLayout;
        }
    }
}
