/*
 * Builds the device list view in code: platform-specific resources and styles, Bluetooth and
 * location warning banners, a refresh header, an empty-state panel and a bound device list.
 */
using System;
using Ralsanex.TestFlow.Plugin.Opm.Views.Behaviors;
using Ralsanex.TestFlow.Plugin.Opm.Views.Controls;
using Ralsanex.TestFlow.Plugin.Opm.Views.Converter;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    public partial class DeviceListView : ContentView
    {
        /// <summary>
        /// Resources are assigned before the layout is built, and most bindings read the view's own
        /// BindingContext through source: this.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();

            var headerHeight = new OnPlatform<double> { Android = 48d, iOS = 60d };
            resources.Add("HeaderHeight", headerHeight);
            resources.Add("ListRowHeight", (double)new OnPlatform<double> { Android = 34d, iOS = 24d });
            var headerPadding = new OnPlatform<Thickness>
            {
                Android = new Thickness(0, 0, 0, -10),
                iOS = new Thickness(0, 0, 0, -10)
            };
            resources.Add("HeaderPadding", headerPadding);
            resources.Add("SignalImageMargin", (Thickness)new OnPlatform<Thickness>
            {
                Android = new Thickness(0, 7, 0, 0),
                iOS = new Thickness(0, 5, 0, 0)
            });
            var noDeviceFoundMsgMargin = new OnPlatform<Thickness>
            {
                Android = new Thickness(30, 0, 30, 0),
                iOS = new Thickness(30, 15, 30, 0)
            };
            resources.Add("NoDeviceFoundMsgMargin", noDeviceFoundMsgMargin);

            resources.Add("ObjectToIsNotNullBooleanConverter", new ObjectToIsNotNullBooleanConverter());
            resources.Add("DateTimeToFormattedString", new TimestampToDetailConverter());
            var itemTappedConverter = new ItemTappedEventArgsToSelectedItemConverter();
            resources.Add("ItemTappedConverter", itemTappedConverter);
            resources.Add("RssiToImageConverter", new RssiToImageConverter());
            var inverseBoolean = new InverseBooleanConverter();
            resources.Add("InverseBoolean", inverseBoolean);
            resources.Add("CommandToMultiTapConverter", new CommandToMultiTapConverter { NumberOfTapsRequired = 5 });

            var contentBackground = new Style(typeof(StackLayout));
            contentBackground.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = new OnPlatform<Color> { iOS = Color.FromHex("#EBEBEB"), Android = Color.Transparent }
            });
            resources.Add("ContentBackground", contentBackground);

            var titleStyle = new Style(typeof(Label));
            titleStyle.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = new OnPlatform<Color> { iOS = Color.FromHex("#6D6D72"), Android = Color.FromHex("#00AEEF") }
            });
            titleStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            titleStyle.Setters.Add(new Setter
            {
                Property = Label.FontFamilyProperty,
                Value = new OnPlatform<string> { iOS = "SF Display", Android = "Roboto" }
            });
            titleStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(20, 0, 0, 5) });
            titleStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            titleStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start });
            resources.Add("Title", titleStyle);

            var nameStyle = new Style(typeof(Label));
            nameStyle.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = new OnPlatform<Color> { iOS = Color.Black, Android = Color.FromRgba(0, 0, 0, 217) }
            });
            nameStyle.Setters.Add(new Setter
            {
                Property = Label.FontSizeProperty,
                Value = new OnPlatform<double> { iOS = 17d, Android = 16d }
            });
            nameStyle.Setters.Add(new Setter
            {
                Property = Label.FontFamilyProperty,
                Value = new OnPlatform<string> { iOS = "SF Display", Android = "Roboto" }
            });
            resources.Add("Name", nameStyle);

            var lastConnectionStyle = new Style(typeof(Label));
            lastConnectionStyle.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = new OnPlatform<Color> { iOS = Color.FromHex("#999999"), Android = Color.FromRgba(0, 0, 0, 153) }
            });
            lastConnectionStyle.Setters.Add(new Setter
            {
                Property = Label.FontSizeProperty,
                Value = new OnPlatform<double> { iOS = 12d, Android = 13d }
            });
            lastConnectionStyle.Setters.Add(new Setter
            {
                Property = Label.FontFamilyProperty,
                Value = new OnPlatform<string> { iOS = "SF Display", Android = "Roboto" }
            });
            resources.Add("LastConnection", lastConnectionStyle);

            Resources = resources;

            var rootStack = new StackLayout
            {
                BackgroundColor = new OnPlatform<Color> { Android = Color.White }
            };
            var contentStack = new StackLayout { Style = contentBackground };
            var listContainer = new StackLayout();

            var bluetoothOffBanner = new StackLayout
            {
                BackgroundColor = Color.FromHex("#FFC425"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15, 0, 15, 0),
                Margin = new OnPlatform<Thickness> { iOS = new Thickness(0), Android = new Thickness(0, -10, 0, 5) }
            };
            bluetoothOffBanner.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("BindingContext.IsBluetoothStateOn", converter: inverseBoolean, source: this));
            var bluetoothStateLabel = new LabelAutoSize
            {
                FontSize = 16d,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                Margin = new OnPlatform<Thickness> { iOS = new Thickness(0, 10, 0, 10), Android = new Thickness(0, 14, 0, 10) }
            };
            bluetoothStateLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.StateText", source: this));
            bluetoothOffBanner.Children.Add(bluetoothStateLabel);
            listContainer.Children.Add(bluetoothOffBanner);

            var locationDisabledBanner = new StackLayout
            {
                BackgroundColor = Color.FromHex("#FFC425"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15, 0, 15, 0),
                Margin = new OnPlatform<Thickness> { iOS = new Thickness(0), Android = new Thickness(0, -10, 0, 5) }
            };
            locationDisabledBanner.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("BindingContext.IsLocationDisabled", source: this));
            var locationDisabledLabel = new LabelAutoSize
            {
                FontSize = 16d,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                Margin = new OnPlatform<Thickness> { iOS = new Thickness(0, 10, 0, 10), Android = new Thickness(0, 14, 0, 10) }
            };
            locationDisabledLabel.SetBinding(Label.TextProperty,
                new Binding("BindingContext.LocationDisableInformationText", source: this));
            locationDisabledBanner.Children.Add(locationDisabledLabel);
            listContainer.Children.Add(locationDisabledBanner);

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Style = contentBackground,
                Padding = headerPadding,
                HeightRequest = headerHeight,
                VerticalOptions = LayoutOptions.Start
            };
            header.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsBluetoothStateOn", source: this));
            var headerLabel = new LabelAutoSize
            {
                Style = titleStyle,
                VerticalOptions = new OnPlatform<LayoutOptions> { iOS = LayoutOptions.EndAndExpand, Android = LayoutOptions.Center }
            };
            headerLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.OpticalXplorerHeader", source: this));
            header.Children.Add(headerLabel);
            var refreshIndicator = new ActivityIndicator
            {
                Margin = new Thickness(0, 0, 15, 0),
                HeightRequest = 30d,
                WidthRequest = 30d,
                HorizontalOptions = new OnPlatform<LayoutOptions> { iOS = LayoutOptions.StartAndExpand, Android = LayoutOptions.EndAndExpand },
                VerticalOptions = new OnPlatform<LayoutOptions> { iOS = LayoutOptions.EndAndExpand, Android = LayoutOptions.Center },
                Color = new OnPlatform<Color> { Android = Color.FromHex("#009DD6") }
            };
            refreshIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("BindingContext.IsRefreshing", source: this));
            header.Children.Add(refreshIndicator);
            listContainer.Children.Add(header);

            var noDeviceFoundPanel = new StackLayout
            {
                Margin = new Thickness(0, 5, 0, -11),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            noDeviceFoundPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDeviceNotFoundMessageDisplayed"));
            var swipeDown = new SwipeGestureRecognizer { Direction = SwipeDirection.Down };
            swipeDown.SetBinding(SwipeGestureRecognizer.CommandProperty, new Binding("BindingContext.RefreshCommand", source: this));
            noDeviceFoundPanel.GestureRecognizers.Add(swipeDown);
            var noDeviceShortLabel = new Label
            {
                Margin = noDeviceFoundMsgMargin,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            noDeviceShortLabel.SetBinding(Label.TextProperty, new Binding("NoDevicesFoundMessageShort"));
            noDeviceFoundPanel.Children.Add(noDeviceShortLabel);
            var noDeviceLongLabel = new Label
            {
                Margin = new Thickness(20, 0, 20, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            noDeviceLongLabel.SetBinding(Label.TextProperty, new Binding("NoDevicesFoundMessageLong"));
            noDeviceFoundPanel.Children.Add(noDeviceLongLabel);
            listContainer.Children.Add(noDeviceFoundPanel);

            var deviceList = new ListView
            {
                Margin = new Thickness(0, 5, 0, 0),
                BackgroundColor = Color.White,
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = new OnPlatform<Color> { iOS = Color.FromHex("#D1D1D1"), Android = Color.Transparent }
            };
            deviceList.SetBinding(ListView.ItemsSourceProperty, new Binding("BindingContext.OpmDevices", source: this));
            deviceList.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsBluetoothStateOn", source: this));
            deviceList.SetBinding(ListView.IsPullToRefreshEnabledProperty,
                new Binding("BindingContext.IsRefreshing", converter: inverseBoolean, source: this));
            deviceList.SetBinding(ListView.RefreshCommandProperty, new Binding("BindingContext.RefreshCommand", source: this));
            deviceList.Refreshing += CancelRefreshing;

            var deviceTemplateLoader = new DeviceItemTemplate();
            var deviceTemplate = new DataTemplate(deviceTemplateLoader.LoadDataTemplate);
            deviceTemplateLoader.parentValues = new object[] { deviceTemplate, deviceList, listContainer, contentStack, rootStack, this };
            deviceTemplateLoader.root = this;
            deviceList.ItemTemplate = deviceTemplate;

            var itemTappedBehavior = new EventToCommandBehavior { Converter = itemTappedConverter };
            itemTappedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            itemTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("SelectDeviceCommand"));
            deviceList.Behaviors.Add(itemTappedBehavior);
            deviceList.Footer = new Label();
            listContainer.Children.Add(deviceList);

            contentStack.Children.Add(listContainer);
            rootStack.Children.Add(contentStack);
            Content = rootStack;
        }
    }
}
