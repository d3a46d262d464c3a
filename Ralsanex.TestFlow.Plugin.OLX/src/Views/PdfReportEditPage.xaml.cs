/*
 * Builds the edit page in code: converters and styles go into the page resources, both toolbars
 * are enabled only while no report is in progress, and a form table two-way binds the report
 * fields.
 */
using Ralsanex.TestFlow.Plugin.OLX.Views.Controls;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    public partial class PdfReportEditPage : ContentPage
    {
        private StackLayout toolbarLayoutForAndroid;
        private Grid toolbarLayoutForiOS;
        private CustomTableView customTableView;
        private BorderlessEntry entryName, entryJobId, entryOperator, entryClient, entryLocation, entryFiberId;
        private Editor entryComments;

        /// <summary>
        /// Builds both toolbars; platform visibility is decided outside this method.
        /// </summary>
        private void InitializeComponent()
        {
            var timestampToDetailConverter = new Converter.TimestampToDetailConverter();
            var reportStatusToColorConverter = new Converter.ReportStatusToColorConverter();
            var inverseBooleanConverter = new Converter.InverseBooleanConverter();

            var resources = new ResourceDictionary();
            resources.Add("TimestampToDetailConverter", timestampToDetailConverter);
            resources.Add("ReportStatusToColorConverter", reportStatusToColorConverter);

            var contentBackgroundStyle = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new OnPlatform<Color> { iOS = new Color(0.9215686321258545, 0.9215686321258545, 0.9215686321258545, 1), Android = Color.Transparent } },
                    new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new OnPlatform<Thickness> { iOS = new Thickness(0, 0, 0, 0), Android = new Thickness(0, 0, 0, 20) } }
                }
            };
            resources.Add("ContentBackground", contentBackgroundStyle);

            var stackIdStyle = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 13, 10, 0) },
                    new Setter { Property = StackLayout.SpacingProperty, Value = -6d },
                    new Setter { Property = StackLayout.OrientationProperty, Value = new OnPlatform<StackOrientation> { Android = StackOrientation.Vertical, iOS = StackOrientation.Horizontal } }
                }
            };
            resources.Add("stackId", stackIdStyle);

            var labelIdStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = View.MarginProperty, Value = new OnPlatform<Thickness> { Android = new Thickness(14, 0, 0, 0), iOS = new Thickness(14, 0, 0, 0) } },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = new OnPlatform<double> { Android = 20, iOS = 36 } },
                    new Setter { Property = Label.FontSizeProperty, Value = new OnPlatform<double> { Android = 14, iOS = 17 } },
                    new Setter { Property = Label.TextColorProperty, Value = new OnPlatform<Color> { Android = new Color(0.5764706134796143, 0.5843137502670288, 0.5960784554481506, 1), iOS = new Color(0, 0, 0, 0.8666666746139526) } }
                }
            };
            resources.Add("labelId", labelIdStyle);

            var entryIdStyle = new Style(typeof(Entry))
            {
                Setters =
                {
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = VisualElement.MinimumWidthRequestProperty, Value = 200d },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 200d },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = new OnPlatform<LayoutOptions> { Android = LayoutOptions.FillAndExpand, iOS = LayoutOptions.EndAndExpand } },
                    new Setter { Property = Entry.HorizontalTextAlignmentProperty, Value = new OnPlatform<TextAlignment> { Android = TextAlignment.Start, iOS = TextAlignment.End } },
                    new Setter { Property = Entry.FontSizeProperty, Value = new OnPlatform<double> { Android = 16, iOS = 17 } },
                    new Setter { Property = View.MarginProperty, Value = new OnPlatform<Thickness> { Android = new Thickness(10, 0, 0, 0), iOS = new Thickness(0, -15, 10, 0) } },
                    new Setter { Property = Entry.TextColorProperty, Value = new OnPlatform<Color> { Android = new Color(0, 0, 0, 0.8666666746139526), iOS = new Color(0.5490196347236633, 0.5490196347236633, 0.5490196347236633, 1) } }
                }
            };
            resources.Add("entryId", entryIdStyle);

            var stackInfoStyle = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 13, 10, 0) },
                    new Setter { Property = StackLayout.SpacingProperty, Value = 0d },
                    new Setter { Property = StackLayout.OrientationProperty, Value = new OnPlatform<StackOrientation> { Android = StackOrientation.Vertical, iOS = StackOrientation.Horizontal } }
                }
            };
            resources.Add("stackInfo", stackInfoStyle);

            var labelInfoFieldStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(16, 5, 10, 0) },
                    new Setter { Property = Label.TextColorProperty, Value = new Color(0, 0, 0, 0.8666666746139526) },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = new OnPlatform<double> { Android = 19, iOS = 36 } },
                    new Setter { Property = Label.FontSizeProperty, Value = new OnPlatform<double> { Android = 16, iOS = 17 } }
                }
            };
            resources.Add("labelInfoField", labelInfoFieldStyle);

            var labelInfoValueStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(16, 5, 10, 0) },
                    new Setter { Property = Label.TextColorProperty, Value = new Color(0, 0, 0, 0.6000000238418579) },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = new OnPlatform<LayoutOptions> { Android = LayoutOptions.Start, iOS = LayoutOptions.EndAndExpand } },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = new OnPlatform<double> { Android = 17, iOS = 36 } },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = new OnPlatform<TextAlignment> { Android = TextAlignment.Start, iOS = TextAlignment.End } },
                    new Setter { Property = Label.FontSizeProperty, Value = new OnPlatform<double> { Android = 14, iOS = 17 } }
                }
            };
            resources.Add("labelInfoValue", labelInfoValueStyle);
            resources.Add("InverseBoolean", inverseBooleanConverter);
            Resources = resources;

            var contentLayout = new StackLayout();

            //Toolbar for Android

            toolbarLayoutForAndroid = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 56,
                BackgroundColor = new Color(0, 0.4117647111415863, 0.6666666865348816, 1)
            };
            toolbarLayoutForAndroid.SetBinding(IsEnabledProperty, "IsReportInProgress", converter: inverseBooleanConverter);

            var cancelToolbarItem = new Image
            {
                Margin = new Thickness(10, 5, 0, 0),
                WidthRequest = 32,
                HeightRequest = 32,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Source = ImageSource.FromFile("IcClose.png")
            };
            var cancelTapGestureRecognizer = new TapGestureRecognizer();
            cancelTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "CancelClickCommand");
            cancelToolbarItem.GestureRecognizers.Add(cancelTapGestureRecognizer);
            toolbarLayoutForAndroid.Children.Add(cancelToolbarItem);

            var titleLabel = new LabelAutoSize
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            titleLabel.FontSize = Device.GetNamedSize(NamedSize.Large, titleLabel);
            titleLabel.SetBinding(Label.TextProperty, "TitleReportDetails");
            titleLabel.TextColor = new Color(1, 1, 1, 1);
            titleLabel.Margin = new Thickness(20, 0, 0, 0);
            toolbarLayoutForAndroid.Children.Add(titleLabel);

            var labelAutoSize = new LabelAutoSize
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            labelAutoSize.FontSize = Device.GetNamedSize(NamedSize.Medium, labelAutoSize);
            labelAutoSize.SetBinding(Label.TextProperty, "TitleCreate");
            labelAutoSize.Margin = new Thickness(5, 0, 10, 0);
            labelAutoSize.SetBinding(Label.TextColorProperty, "IsReportInProgress", converter: reportStatusToColorConverter);
            labelAutoSize.SetBinding(IsEnabledProperty, "IsReportInProgress", converter: inverseBooleanConverter);

            var createTapGestureRecognizer = new TapGestureRecognizer();
            createTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "CreatePdfReportCommand");
            labelAutoSize.GestureRecognizers.Add(createTapGestureRecognizer);
            toolbarLayoutForAndroid.Children.Add(labelAutoSize);
            contentLayout.Children.Add(toolbarLayoutForAndroid);

            //Toolbar for iOS

            toolbarLayoutForiOS = new Grid
            {
                BackgroundColor = new Color(0, 0.4117647111415863, 0.6666666865348816, 1)
            };
            toolbarLayoutForiOS.SetBinding(IsEnabledProperty, "IsReportInProgress", converter: inverseBooleanConverter);
            toolbarLayoutForiOS.RowDefinitions.Add(new RowDefinition { Height = new GridLength(18) });
            toolbarLayoutForiOS.RowDefinitions.Add(new RowDefinition { Height = new GridLength(46) });
            toolbarLayoutForiOS.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            toolbarLayoutForiOS.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            toolbarLayoutForiOS.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var cancelButton = new Button
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = new Color(1, 1, 1, 1),
                FontSize = 14,
                Padding = new Thickness(20, 0, 0, 0)
            };
            Grid.SetRow(cancelButton, 1);
            Grid.SetColumn(cancelButton, 0);
            cancelButton.SetBinding(Button.TextProperty, "TitleCancel");
            cancelButton.SetBinding(Button.CommandProperty, "CancelClickCommand");
            toolbarLayoutForiOS.Children.Add(cancelButton);

            var iosTitleLabel = new LabelAutoSize
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = new Color(1, 1, 1, 1),
                FontSize = 16,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(iosTitleLabel, 1);
            Grid.SetColumn(iosTitleLabel, 1);
            iosTitleLabel.SetBinding(Label.TextProperty, "TitleReportDetails");
            toolbarLayoutForiOS.Children.Add(iosTitleLabel);

            var okButton = new LabelAutoSize
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
                Margin = new Thickness(0, 0, 10, 0)
            };
            Grid.SetRow(okButton, 1);
            Grid.SetColumn(okButton, 2);
            okButton.SetBinding(Label.TextProperty, "TitleCreate");
            okButton.SetBinding(Label.TextColorProperty, "IsReportInProgress", converter: reportStatusToColorConverter);
            okButton.SetBinding(IsEnabledProperty, "IsReportInProgress", converter: inverseBooleanConverter);

            var createTapGestureRecognizer2 = new TapGestureRecognizer();
            createTapGestureRecognizer2.SetBinding(TapGestureRecognizer.CommandProperty, "CreatePdfReportCommand");
            okButton.GestureRecognizers.Add(createTapGestureRecognizer2);
            toolbarLayoutForiOS.Children.Add(okButton);
            contentLayout.Children.Add(toolbarLayoutForiOS);

            var contentBackground = new StackLayout
            {
                Style = contentBackgroundStyle,
                Margin = new Thickness(0, -7, 0, 0)
            };

            customTableView = new CustomTableView
            {
                Intent = TableIntent.Form,
                HasUnevenRows = true,
                HeightRequest = 850,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            customTableView.SeperatorVisible = Device.RuntimePlatform == Device.Android
                ? SeparatorVisibility.None
                : (SeparatorVisibility)CustomTableView.SeperatorVisibleProperty.DefaultValue;

            var tableRoot = new TableRoot();

            //Measurement Section

            var measurementSection = new TableSection();
            measurementSection.SetBinding(TableSectionBase.TitleProperty, "TitleMeasurementName");

            entryName = new BorderlessEntry
            {
                Margin = new Thickness(13, 0, 10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 44,
                Placeholder = "MeasurementName"
            };
            entryName.SetBinding(Entry.TextProperty, "MeasurementName", BindingMode.TwoWay);
            entryName.TextColor = new Color(0, 0, 0, 0.8666666746139526);
            entryName.FontSize = 17;

            var nameEntryStack = new StackLayout { Children = { entryName } };
            measurementSection.Add(new ViewCell { View = nameEntryStack });
            tableRoot.Add(measurementSection);

            //Identifier Section

            var identifierSection = new TableSection();
            identifierSection.SetBinding(TableSectionBase.TitleProperty, "TitleIdentifiers");

            var jobIdStack = new StackLayout { Style = stackIdStyle };
            var jobIdLabel = new LabelAutoSize { Style = labelIdStyle };
            jobIdLabel.SetBinding(Label.TextProperty, "TitleJobId");
            jobIdStack.Children.Add(jobIdLabel);

            entryJobId = new BorderlessEntry { Style = entryIdStyle };
            entryJobId.SetBinding(Entry.TextProperty, "JobIdValue", BindingMode.TwoWay);
            jobIdStack.Children.Add(entryJobId);

            identifierSection.Add(new ViewCell { View = jobIdStack });

            var operatorStack = new StackLayout { Style = stackIdStyle };
            var operatorLabel = new LabelAutoSize { Style = labelIdStyle };
            operatorLabel.SetBinding(Label.TextProperty, "TitleOperator");
            operatorStack.Children.Add(operatorLabel);

            entryOperator = new BorderlessEntry { Style = entryIdStyle };
            entryOperator.SetBinding(Entry.TextProperty, "OperatorValue", BindingMode.TwoWay);
            operatorStack.Children.Add(entryOperator);

            identifierSection.Add(new ViewCell { View = operatorStack });

            var customerStack = new StackLayout { Style = stackIdStyle };
            var customerLabel = new LabelAutoSize { Style = labelIdStyle };
            customerLabel.SetBinding(Label.TextProperty, "TitleCustomer");
            customerStack.Children.Add(customerLabel);

            entryClient = new BorderlessEntry { Style = entryIdStyle };
            entryClient.SetBinding(Entry.TextProperty, "CustomerValue", BindingMode.TwoWay);
            customerStack.Children.Add(entryClient);

            identifierSection.Add(new ViewCell { View = customerStack });

            var locationStack = new StackLayout { Style = stackIdStyle };
            var locationLabel = new LabelAutoSize { Style = labelIdStyle };
            locationLabel.SetBinding(Label.TextProperty, "TitleLocation");
            locationStack.Children.Add(locationLabel);

            entryLocation = new BorderlessEntry { Style = entryIdStyle };
            entryLocation.SetBinding(Entry.TextProperty, "LocationValue", BindingMode.TwoWay);
            locationStack.Children.Add(entryLocation);

            identifierSection.Add(new ViewCell { View = locationStack });

            var fiberIdStack = new StackLayout { Style = stackIdStyle };
            var fiberIdLabel = new LabelAutoSize { Style = labelIdStyle };
            fiberIdLabel.SetBinding(Label.TextProperty, "TitleFiberId");
            fiberIdStack.Children.Add(fiberIdLabel);

            entryFiberId = new BorderlessEntry { Style = entryIdStyle };
            entryFiberId.SetBinding(Entry.TextProperty, "FiberIdValue", BindingMode.TwoWay);
            fiberIdStack.Children.Add(entryFiberId);

            identifierSection.Add(new ViewCell { View = fiberIdStack });

            var commentsStack = new StackLayout
            {
                Margin = new Thickness(0, 13, 10, 0),
                Spacing = -6
            };

            var commentsLabel = new LabelAutoSize { Style = labelIdStyle };
            commentsLabel.SetBinding(Label.TextProperty, "TitleComments");
            commentsStack.Children.Add(commentsLabel);

            //Free text input
            entryComments = new Editor();
            entryComments.SetBinding(Editor.TextProperty, "CommentsValue", BindingMode.TwoWay);
            entryComments.MinimumWidthRequest = 200;
            entryComments.WidthRequest = 200;
            entryComments.HeightRequest = 80;
            entryComments.Margin = new Thickness(10, 0, 0, 0);
            entryComments.FontSize = Device.RuntimePlatform == Device.iOS ? 17 : 16;
            entryComments.TextColor = Device.RuntimePlatform == Device.iOS ? Color.FromHex("#8c8c8c") : Color.FromHex("#dd000000");

            commentsStack.Children.Add(entryComments);

            identifierSection.Add(new ViewCell { View = commentsStack });
            tableRoot.Add(identifierSection);

            //Information Section

            var infoSection = new TableSection();
            infoSection.SetBinding(TableSectionBase.TitleProperty, "TitleInformation");

            var measurementDateStack = new StackLayout
            {
                Margin = new Thickness(0, 13, 10, 0),
                Spacing = 0,
                Orientation = Device.RuntimePlatform == Device.iOS ? StackOrientation.Horizontal : StackOrientation.Vertical,
                HeightRequest = new OnPlatform<double> { Android = 64, iOS = 44 }
            };

            var measurementDateLabel = new LabelAutoSize { Style = labelInfoFieldStyle };
            measurementDateLabel.SetBinding(Label.TextProperty, "MeasurementDate");
            measurementDateStack.Children.Add(measurementDateLabel);

            var measurementTimestampValueLabel = new LabelAutoSize { Style = labelInfoValueStyle };
            measurementTimestampValueLabel.SetBinding(Label.TextProperty, "TestRecordTimestamp", converter: timestampToDetailConverter);
            measurementDateStack.Children.Add(measurementTimestampValueLabel);

            infoSection.Add(new ViewCell { View = measurementDateStack });

            var instrumentStack = new StackLayout
            {
                Margin = new Thickness(0, 13, 10, 0),
                Spacing = 0,
                Orientation = Device.RuntimePlatform == Device.iOS ? StackOrientation.Horizontal : StackOrientation.Vertical,
                HeightRequest = new OnPlatform<double> { Android = 64, iOS = 44 }
            };

            var instrumentLabel = new LabelAutoSize { Style = labelInfoFieldStyle };
            instrumentLabel.SetBinding(Label.TextProperty, "Instrument");
            instrumentStack.Children.Add(instrumentLabel);

            var instrumentValueLabel = new LabelAutoSize { Style = labelInfoValueStyle };
            instrumentValueLabel.SetBinding(Label.TextProperty, "InstrumentValue");
            instrumentStack.Children.Add(instrumentValueLabel);

            infoSection.Add(new ViewCell { View = instrumentStack });
            tableRoot.Add(infoSection);

            customTableView.Root = tableRoot;
            contentBackground.Children.Add(customTableView);
            contentLayout.Children.Add(contentBackground);

            Content = contentLayout;
        }
    }
}
