/*
 * Builds the Wi-Fi settings page in code: platform-dependent styles and converters go into
 * Resources, then both toolbars, the on/off switch and the connected, saved and available network
 * sections, each bound by property name to the binding context.
 */
using Ralsanex.TestFlow.Plugin.OLX.Util;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Behaviors;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Ralsanex.TestFlow.Plugin.OLX.Views.Connectors;
using Ralsanex.TestFlow.Plugin.OLX.Views.Controls;
using Ralsanex.TestFlow.Plugin.OLX.Views.Converter;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WifiSettingsPage : ContentPage, IGoBackPage
    {
        private static T OnPlatformValue<T>(T iOS, T android)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                default:
                    // Other platforms get default(T), so a style value falls back to null, false
                    // or 0.
                    return default(T);
            }
        }

        /// <summary>
        /// Styles are built before the controls that use them, and each list template gets its
        /// enclosing layouts and this page through parentValues.
        /// </summary>
        private void InitializeComponent()
        {
            var separatorColor = OnPlatformValue(Color.FromHex("#D1D1D1"), Color.Transparent);
            var wifiStrengthToImageConverter = new WifiStrengthToImageConverter();
            var itemTappedConverter = new ItemTappedEventArgsToSelectedItemConverter();
            var wifiLockToImageConverter = new WifiLockToImageConverter();
            var inverseBoolean = new InverseBooleanConverter();

            var contentBackground = new Style(typeof(StackLayout));
            contentBackground.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = OnPlatformValue(Color.FromHex("#EBEBEB"), Color.Transparent) });

            var stackSection = new Style(typeof(StackLayout));
            stackSection.Setters.Add(new Setter { Property = View.MarginProperty, Value = OnPlatformValue(new Thickness(0, 5, 0, 0), new Thickness(0, -10, 0, 0)) });

            var titleStyle = new Style(typeof(Label));
            titleStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = OnPlatformValue(Color.FromHex("#6D6D72"), Color.FromHex("#00AEEF")) });
            titleStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            titleStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = OnPlatformValue("SF Display", "Roboto") });
            titleStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(20, 0, 0, 0) });
            titleStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.End });
            titleStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start });
            titleStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = itemHeight });

            var boxSeparatorStyle = new Style(typeof(BoxView));
            boxSeparatorStyle.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = OnPlatformValue(false, true) });
            boxSeparatorStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0) });
            boxSeparatorStyle.Setters.Add(new Setter { Property = BoxView.ColorProperty, Value = Color.FromHex("#d1d1d1") });
            boxSeparatorStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            boxSeparatorStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 1d });
            boxSeparatorStyle.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.5 });

            var labelSsid = new Style(typeof(Label));
            labelSsid.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            labelSsid.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = OnPlatformValue(17d, 16d) });
            labelSsid.Setters.Add(new Setter { Property = View.MarginProperty, Value = OnPlatformValue(new Thickness(20, 0, 0, 0), new Thickness(20, 0, 0, 0)) });
            labelSsid.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            labelSsid.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            labelSsid.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand });

            var imageStyleSecured = new Style(typeof(Image));
            imageStyleSecured.Setters.Add(new Setter { Property = View.MarginProperty, Value = OnPlatformValue(new Thickness(0, 0, 10, 0), new Thickness(0, 0, 10, 0)) });
            imageStyleSecured.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });

            var imageStyleStrength = new Style(typeof(Image));
            imageStyleStrength.Setters.Add(new Setter { Property = View.MarginProperty, Value = OnPlatformValue(new Thickness(0, 0, 10, 0), new Thickness(0, 0, 15, 0)) });
            imageStyleStrength.Setters.Add(new Setter { Property = Image.AspectProperty, Value = Aspect.AspectFit });
            imageStyleStrength.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = OnPlatformValue(20d, 24d) });
            imageStyleStrength.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = OnPlatformValue(20d, 24d) });
            imageStyleStrength.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });

            var imageButtonStyle = new Style(typeof(ImageButton));
            imageButtonStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = OnPlatformValue(new Thickness(0, 0, 5, 0), new Thickness(0, 0, 10, 0)) });
            imageButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            imageButtonStyle.Setters.Add(new Setter { Property = ImageButton.AspectProperty, Value = Aspect.AspectFit });
            imageButtonStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 28d });
            imageButtonStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 28d });
            imageButtonStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });

            Resources = new ResourceDictionary
            {
                { "SeparatorColor", separatorColor },
                { "WifiStrengthToImageConverter", wifiStrengthToImageConverter },
                { "ItemTappedConverter", itemTappedConverter },
                { "WifiLockToImageConverter", wifiLockToImageConverter },
                { "InverseBoolean", inverseBoolean },
                { "ContentBackground", contentBackground },
                { "StackSection", stackSection },
                { "Title", titleStyle },
                { "BoxSeparatorStyle", boxSeparatorStyle },
                { "LabelSsid", labelSsid },
                { "ImageStyleSecured", imageStyleSecured },
                { "ImageStyleStrength", imageStyleStrength },
                { "ImageButtonStyle", imageButtonStyle }
            };

            WifiSettings = this;
            SetBinding(Page.TitleProperty, "TitleOx1Wifi");

            var rootLayout = new StackLayout
            {
                Style = contentBackground,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Toolbar shown on Android
            toolbarLayoutForAndroid = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 56,
                BackgroundColor = Color.FromHex("#0069AA")
            };
            var backArrowAndroid = new Image
            {
                Margin = new Thickness(10, 5, 0, 0),
                WidthRequest = 32,
                HeightRequest = 32,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Source = "GoBackArrow.png"
            };
            var backTapAndroid = new TapGestureRecognizer();
            backTapAndroid.SetBinding(TapGestureRecognizer.CommandProperty, "GoBackToSettingsCommand");
            backArrowAndroid.GestureRecognizers.Add(backTapAndroid);
            toolbarLayoutForAndroid.Children.Add(backArrowAndroid);
            var titleAndroid = new LabelAutoSize
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(LabelAutoSize)),
                TextColor = Color.White,
                Margin = new Thickness(20, 0, 0, 0)
            };
            titleAndroid.SetBinding(Label.TextProperty, "TitleOx1Wifi");
            toolbarLayoutForAndroid.Children.Add(titleAndroid);
            rootLayout.Children.Add(toolbarLayoutForAndroid);

            // Toolbar shown on iOS
            toolbarLayoutForiOS = new Grid { BackgroundColor = Color.FromHex("#0069AA") };
            toolbarLayoutForiOS.RowDefinitions.Add(new RowDefinition { Height = new GridLength(18) });
            toolbarLayoutForiOS.RowDefinitions.Add(new RowDefinition { Height = new GridLength(46) });
            toolbarLayoutForiOS.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            toolbarLayoutForiOS.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            toolbarLayoutForiOS.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var backLayoutiOS = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            Grid.SetRow(backLayoutiOS, 1);
            Grid.SetColumn(backLayoutiOS, 0);
            var backTapiOS = new TapGestureRecognizer();
            backTapiOS.SetBinding(TapGestureRecognizer.CommandProperty, "GoBackToSettingsCommand");
            backLayoutiOS.GestureRecognizers.Add(backTapiOS);
            backLayoutiOS.Children.Add(new Image
            {
                WidthRequest = 32,
                HeightRequest = 32,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Source = "ArrowLeftLight.png"
            });
            var backTitleiOS = new LabelAutoSize
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                FontSize = 16
            };
            backTitleiOS.SetBinding(Label.TextProperty, "TitleSettings");
            backLayoutiOS.Children.Add(backTitleiOS);
            toolbarLayoutForiOS.Children.Add(backLayoutiOS);
            var titleiOS = new LabelAutoSize
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(titleiOS, 1);
            Grid.SetColumn(titleiOS, 1);
            titleiOS.SetBinding(Label.TextProperty, "TitleOx1Wifi");
            toolbarLayoutForiOS.Children.Add(titleiOS);
            rootLayout.Children.Add(toolbarLayoutForiOS);

            var scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var sectionsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Wi-Fi on/off switch
            sectionWifiControl = new SwitchCellView
            {
                Margin = OnPlatformValue(new Thickness(0, 25, 0, 0), new Thickness(0, 5, 0, 0))
            };
            sectionWifiControl.SetBinding(SwitchCellView.LabelProperty, "TitleOx1Wifi");
            sectionWifiControl.SetBinding(SwitchCellView.IsToggledProperty, "IsWifiOn");
            sectionWifiControl.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsTurningUpOrDown", converter: inverseBoolean));
            sectionsLayout.Children.Add(sectionWifiControl);

            // Connected network
            var connectedSection = new StackLayout { Style = stackSection };
            connectedSection.SetBinding(VisualElement.IsVisibleProperty, "ShowConnectedNetwork");
            connectedSection.SetBinding(VisualElement.IsEnabledProperty, "IsUiEnabled");
            var connectedTitle = new LabelAutoSize { Style = titleStyle };
            connectedTitle.SetBinding(Label.TextProperty, "TitleConnectedNetworks");
            connectedSection.Children.Add(connectedTitle);
            connectedSection.Children.Add(new BoxView { Style = boxSeparatorStyle });
            var connectedNetworkRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = itemHeight,
                BackgroundColor = OnPlatformValue(Color.White, Color.Transparent)
            };
            var connectedSsid = new Label { Style = labelSsid };
            connectedSsid.SetBinding(Label.TextProperty, "ConnectedNetwork.Ssid");
            connectedNetworkRow.Children.Add(connectedSsid);
            var connectingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 18,
                WidthRequest = 18,
                Margin = OnPlatformValue(new Thickness(0, 0, 10, 0), new Thickness(0, 0, 10, 0)),
                Color = OnPlatformValue(default(Color), Color.FromHex("#009DD6"))
            };
            connectingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsConnecting");
            connectedNetworkRow.Children.Add(connectingIndicator);
            var securedImage = new Image
            {
                Source = "wifi_lock.png",
                Style = imageStyleSecured
            };
            securedImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("ConnectedNetwork", converter: wifiLockToImageConverter));
            connectedNetworkRow.Children.Add(securedImage);
            var strengthImage = new Image { Style = imageStyleStrength };
            strengthImage.SetBinding(Image.SourceProperty, new Binding("ConnectedNetwork", converter: wifiStrengthToImageConverter));
            connectedNetworkRow.Children.Add(strengthImage);
            var forgetButton = new ImageButton
            {
                Source = "ic_Delete.png",
                Style = imageButtonStyle
            };
            forgetButton.SetBinding(ImageButton.CommandParameterProperty, "ConnectedNetwork");
            forgetButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ForgetSavedWifiCommand", source: this));
            connectedNetworkRow.Children.Add(forgetButton);
            connectedSection.Children.Add(connectedNetworkRow);
            sectionsLayout.Children.Add(connectedSection);

            // Saved networks
            var savedSection = new StackLayout { Style = stackSection };
            savedSection.SetBinding(VisualElement.IsVisibleProperty, "ShowSavedNetworks");
            savedSection.SetBinding(VisualElement.IsEnabledProperty, "IsUiEnabled");
            var savedTitle = new LabelAutoSize
            {
                Style = titleStyle,
                VerticalTextAlignment = TextAlignment.End
            };
            savedTitle.SetBinding(Label.TextProperty, "TitleSavedNetworks");
            savedSection.Children.Add(savedTitle);
            savedSection.Children.Add(new BoxView { Style = boxSeparatorStyle });
            listSavedNetworks = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SelectionMode = ListViewSelectionMode.None,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                SeparatorColor = separatorColor
            };
            listSavedNetworks.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "SavedNetworksList");
            listSavedNetworks.ItemTemplate = new DataTemplate(new SavedNetworkTemplate
            {
                parentValues = new object[] { listSavedNetworks, savedSection, sectionsLayout, scrollView, rootLayout, this },
                root = this
            }.LoadDataTemplate);
            listSavedNetworks.Footer = new Label();
            var savedTappedBehavior = new EventToCommandBehavior { Converter = itemTappedConverter };
            savedTappedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            savedTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ConnectToWifiCommand");
            listSavedNetworks.Behaviors.Add(savedTappedBehavior);
            savedSection.Children.Add(listSavedNetworks);
            sectionsLayout.Children.Add(savedSection);

            // Available networks header
            var availableHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Style = stackSection
            };
            availableHeader.SetBinding(VisualElement.IsVisibleProperty, "IsWifiOn");
            var availableTitle = new LabelAutoSize { Style = titleStyle };
            availableTitle.SetBinding(Label.TextProperty, "TitleAvailableNetworks");
            availableHeader.Children.Add(availableTitle);
            var scanningIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 0, 0, 0),
                HeightRequest = 18,
                WidthRequest = 18,
                Color = OnPlatformValue(default(Color), Color.FromHex("#009DD6"))
            };
            scanningIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsScanning");
            availableHeader.Children.Add(scanningIndicator);
            sectionsLayout.Children.Add(availableHeader);

            // Available networks
            var availableSection = new StackLayout { Margin = new Thickness(0, 0, 0, 0) };
            availableSection.SetBinding(VisualElement.IsVisibleProperty, "ShowAvailableNetworks");
            availableSection.SetBinding(VisualElement.IsEnabledProperty, "IsUiEnabled");
            availableSection.Children.Add(new BoxView { Style = boxSeparatorStyle });
            listAvailableNetworks = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SelectionMode = ListViewSelectionMode.None,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                SeparatorColor = separatorColor
            };
            listAvailableNetworks.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "AvailableNetworksList");
            listAvailableNetworks.ItemTemplate = new DataTemplate(new AvailableNetworkTemplate
            {
                parentValues = new object[] { listAvailableNetworks, availableSection, sectionsLayout, scrollView, rootLayout, this },
                root = this
            }.LoadDataTemplate);
            var availableTappedBehavior = new EventToCommandBehavior { Converter = itemTappedConverter };
            availableTappedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            availableTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ConnectToWifiCommand");
            listAvailableNetworks.Behaviors.Add(availableTappedBehavior);
            listAvailableNetworks.Footer = new Label();
            availableSection.Children.Add(listAvailableNetworks);
            sectionsLayout.Children.Add(availableSection);

            scrollView.Content = sectionsLayout;
            rootLayout.Children.Add(scrollView);
            Content = rootLayout;
        }
    }
}
