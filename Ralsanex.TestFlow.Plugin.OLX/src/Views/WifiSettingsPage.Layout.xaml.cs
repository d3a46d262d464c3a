/*
 * Builds the Wi-Fi settings page in code: shared styles and converters go into page resources,
 * then the toolbars, Wi-Fi switch and network sections are bound by property name.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Ralsanex.TestFlow.Plugin.OLX.Views.Controls;
using Ralsanex.TestFlow.Plugin.OLX.Views.Converter;
using Ralsanex.TestFlow.Plugin.OLX.Views.Behaviors;
namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
	public partial class WifiSettingsPage : ContentPage, IGoBackPage
	{
		/// <summary>
		/// Each list's item template is built by its loader's LoadDataTemplate, which is given the
		/// chain of parent elements from the template up to the page.
		/// </summary>
		private void InitializeComponent()
		{
			WifiSettings = this;

			var separatorColor = new OnPlatform<Color> { iOS = Color.FromHex("#D1D1D1"), Android = Color.Transparent };
			var wifiStrengthToImageConverter = new WifiStrengthToImageConverter();
			var itemTappedConverter = new ItemTappedEventArgsToSelectedItemConverter();
			var wifiLockToImageConverter = new WifiLockToImageConverter();
			var inverseBooleanConverter = new InverseBooleanConverter();

			var contentBackgroundStyle = new Style(typeof(StackLayout));
			contentBackgroundStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new OnPlatform<Color> { iOS = Color.FromHex("#EBEBEB"), Android = Color.Transparent } });

			var stackSectionStyle = new Style(typeof(StackLayout));
			stackSectionStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new OnPlatform<Thickness> { iOS = new Thickness(0, 5, 0, 0), Android = new Thickness(0, -10, 0, 0) } });

			var titleStyle = new Style(typeof(Label));
			titleStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new OnPlatform<Color> { iOS = Color.FromHex("#6D6D72"), Android = Color.FromHex("#00AEEF") } });
			titleStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
			titleStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = new OnPlatform<string> { iOS = "SF Display", Android = "Roboto" } });
			titleStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(20, 0, 0, 0) });
			titleStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.End });
			titleStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start });
			titleStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = itemHeight });

			var boxSeparatorStyle = new Style(typeof(BoxView));
			boxSeparatorStyle.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = new OnPlatform<bool> { iOS = false, Android = true } });
			boxSeparatorStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0) });
			boxSeparatorStyle.Setters.Add(new Setter { Property = BoxView.ColorProperty, Value = Color.FromHex("#D1D1D1") });
			boxSeparatorStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
			boxSeparatorStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 1d });
			boxSeparatorStyle.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.5 });

			var labelSsidStyle = new Style(typeof(Label));
			labelSsidStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
			labelSsidStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = new OnPlatform<double> { iOS = 17, Android = 16 } });
			labelSsidStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new OnPlatform<Thickness> { iOS = new Thickness(20, 0, 0, 0), Android = new Thickness(20, 0, 0, 0) } });
			labelSsidStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
			labelSsidStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
			labelSsidStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand });

			var imageStyleSecured = new Style(typeof(Image));
			imageStyleSecured.Setters.Add(new Setter { Property = View.MarginProperty, Value = new OnPlatform<Thickness> { iOS = new Thickness(0, 0, 10, 0), Android = new Thickness(0, 0, 10, 0) } });
			imageStyleSecured.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });

			var imageStyleStrength = new Style(typeof(Image));
			imageStyleStrength.Setters.Add(new Setter { Property = View.MarginProperty, Value = new OnPlatform<Thickness> { iOS = new Thickness(0, 0, 10, 0), Android = new Thickness(0, 0, 15, 0) } });
			imageStyleStrength.Setters.Add(new Setter { Property = Image.AspectProperty, Value = Aspect.AspectFit });
			imageStyleStrength.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = new OnPlatform<double> { iOS = 20, Android = 24 } });
			imageStyleStrength.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = new OnPlatform<double> { iOS = 20, Android = 24 } });
			imageStyleStrength.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });

			var imageButtonStyle = new Style(typeof(ImageButton));
			imageButtonStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new OnPlatform<Thickness> { iOS = new Thickness(0, 0, 5, 0), Android = new Thickness(0, 0, 10, 0) } });
			imageButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
			imageButtonStyle.Setters.Add(new Setter { Property = ImageButton.AspectProperty, Value = Aspect.AspectFit });
			imageButtonStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 28d });
			imageButtonStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 28d });
			imageButtonStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });

			var resources = new ResourceDictionary();
			resources.Add("SeparatorColor", separatorColor);
			resources.Add("WifiStrengthToImageConverter", wifiStrengthToImageConverter);
			resources.Add("ItemTappedConverter", itemTappedConverter);
			resources.Add("WifiLockToImageConverter", wifiLockToImageConverter);
			resources.Add("InverseBoolean", inverseBooleanConverter);
			resources.Add("ContentBackground", contentBackgroundStyle);
			resources.Add("StackSection", stackSectionStyle);
			resources.Add("Title", titleStyle);
			resources.Add("BoxSeparatorStyle", boxSeparatorStyle);
			resources.Add("LabelSsid", labelSsidStyle);
			resources.Add("ImageStyleSecured", imageStyleSecured);
			resources.Add("ImageStyleStrength", imageStyleStrength);
			resources.Add("ImageButtonStyle", imageButtonStyle);
			Resources = resources;

			this.SetBinding(Page.TitleProperty, "TitleOx1Wifi");

			var rootLayout = new StackLayout
			{
				Style = contentBackgroundStyle,
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			// Android toolbar
			toolbarLayoutForAndroid = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Horizontal,
				HeightRequest = 56,
				BackgroundColor = Color.FromHex("#0069AA")
			};
			var androidBackImage = new Image
			{
				Margin = new Thickness(10, 5, 0, 0),
				WidthRequest = 32,
				HeightRequest = 32,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				Source = "GoBackArrow.png"
			};
			var androidBackTap = new TapGestureRecognizer();
			androidBackTap.SetBinding(TapGestureRecognizer.CommandProperty, "GoBackToSettingsCommand");
			androidBackImage.GestureRecognizers.Add(androidBackTap);
			toolbarLayoutForAndroid.Children.Add(androidBackImage);
			var androidTitleLabel = new LabelAutoSize
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(LabelAutoSize)),
				TextColor = Color.White,
				Margin = new Thickness(20, 0, 0, 0)
			};
			androidTitleLabel.SetBinding(Label.TextProperty, "TitleOx1Wifi");
			toolbarLayoutForAndroid.Children.Add(androidTitleLabel);
			rootLayout.Children.Add(toolbarLayoutForAndroid);

			// iOS toolbar
			toolbarLayoutForiOS = new Grid { BackgroundColor = Color.FromHex("#0069AA") };
			toolbarLayoutForiOS.RowDefinitions.Add(new RowDefinition { Height = new GridLength(18) });
			toolbarLayoutForiOS.RowDefinitions.Add(new RowDefinition { Height = new GridLength(46) });
			toolbarLayoutForiOS.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			toolbarLayoutForiOS.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			toolbarLayoutForiOS.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			var iosBackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
			Grid.SetRow(iosBackLayout, 1);
			Grid.SetColumn(iosBackLayout, 0);
			var iosBackTap = new TapGestureRecognizer();
			iosBackTap.SetBinding(TapGestureRecognizer.CommandProperty, "GoBackToSettingsCommand");
			iosBackLayout.GestureRecognizers.Add(iosBackTap);
			iosBackLayout.Children.Add(new Image
			{
				WidthRequest = 32,
				HeightRequest = 32,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				Source = "ArrowLeftLight.png"
			});
			var iosBackLabel = new LabelAutoSize
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				TextColor = Color.White,
				FontSize = 16
			};
			iosBackLabel.SetBinding(Label.TextProperty, "TitleSettings");
			iosBackLayout.Children.Add(iosBackLabel);
			toolbarLayoutForiOS.Children.Add(iosBackLayout);
			var iosTitleLabel = new LabelAutoSize
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				TextColor = Color.White,
				FontSize = 16,
				FontAttributes = FontAttributes.Bold
			};
			Grid.SetRow(iosTitleLabel, 1);
			Grid.SetColumn(iosTitleLabel, 1);
			iosTitleLabel.SetBinding(Label.TextProperty, "TitleOx1Wifi");
			toolbarLayoutForiOS.Children.Add(iosTitleLabel);
			rootLayout.Children.Add(toolbarLayoutForiOS);

			var scrollView = new ScrollView { Orientation = ScrollOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand };
			var scrollContent = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand };

			// Wi-Fi on/off switch
			sectionWifiControl = new SwitchCellView
			{
				Margin = (Thickness)new OnPlatform<Thickness> { iOS = new Thickness(0, 25, 0, 0), Android = new Thickness(0, 5, 0, 0) }
			};
			sectionWifiControl.SetBinding(SwitchCellView.LabelProperty, "TitleOx1Wifi");
			sectionWifiControl.SetBinding(SwitchCellView.IsToggledProperty, "IsWifiOn");
			sectionWifiControl.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsTurningUpOrDown", converter: inverseBooleanConverter));
			scrollContent.Children.Add(sectionWifiControl);

			// Connected network
			var connectedNetworkSection = new StackLayout { Style = stackSectionStyle };
			connectedNetworkSection.SetBinding(VisualElement.IsVisibleProperty, "ShowConnectedNetwork");
			connectedNetworkSection.SetBinding(VisualElement.IsEnabledProperty, "IsUiEnabled");
			var connectedNetworkTitle = new LabelAutoSize { Style = titleStyle };
			connectedNetworkTitle.SetBinding(Label.TextProperty, "TitleConnectedNetworks");
			connectedNetworkSection.Children.Add(connectedNetworkTitle);
			connectedNetworkSection.Children.Add(new BoxView { Style = boxSeparatorStyle });

			var connectedNetworkRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HeightRequest = itemHeight,
				BackgroundColor = (Color)new OnPlatform<Color> { iOS = Color.White, Android = Color.Transparent }
			};
			var connectedSsidLabel = new Label { Style = labelSsidStyle };
			connectedSsidLabel.SetBinding(Label.TextProperty, "ConnectedNetwork.Ssid");
			connectedNetworkRow.Children.Add(connectedSsidLabel);
			var connectingIndicator = new ActivityIndicator
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				HeightRequest = 18,
				WidthRequest = 18,
				Margin = (Thickness)new OnPlatform<Thickness> { iOS = new Thickness(0, 0, 10, 0), Android = new Thickness(0, 0, 10, 0) },
				Color = (Color)new OnPlatform<Color> { Android = Color.FromHex("#009DD6") }
			};
			connectingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsConnecting");
			connectedNetworkRow.Children.Add(connectingIndicator);
			var connectedLockImage = new Image { Source = "wifi_lock.png", Style = imageStyleSecured };
			connectedLockImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("ConnectedNetwork", converter: wifiLockToImageConverter));
			connectedNetworkRow.Children.Add(connectedLockImage);
			var connectedStrengthImage = new Image { Style = imageStyleStrength };
			connectedStrengthImage.SetBinding(Image.SourceProperty, new Binding("ConnectedNetwork", converter: wifiStrengthToImageConverter));
			connectedNetworkRow.Children.Add(connectedStrengthImage);
			var forgetButton = new ImageButton { Source = "ic_Delete.png", Style = imageButtonStyle };
			forgetButton.SetBinding(ImageButton.CommandParameterProperty, "ConnectedNetwork");
			forgetButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ForgetSavedWifiCommand", source: this));
			connectedNetworkRow.Children.Add(forgetButton);
			connectedNetworkSection.Children.Add(connectedNetworkRow);
			scrollContent.Children.Add(connectedNetworkSection);

			// Saved networks
			var savedNetworksSection = new StackLayout { Style = stackSectionStyle };
			savedNetworksSection.SetBinding(VisualElement.IsVisibleProperty, "ShowSavedNetworks");
			savedNetworksSection.SetBinding(VisualElement.IsEnabledProperty, "IsUiEnabled");
			var savedNetworksTitle = new LabelAutoSize { Style = titleStyle, VerticalTextAlignment = TextAlignment.End };
			savedNetworksTitle.SetBinding(Label.TextProperty, "TitleSavedNetworks");
			savedNetworksSection.Children.Add(savedNetworksTitle);
			savedNetworksSection.Children.Add(new BoxView { Style = boxSeparatorStyle });
			listSavedNetworks = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				SelectionMode = ListViewSelectionMode.None,
				VerticalScrollBarVisibility = ScrollBarVisibility.Never,
				SeparatorColor = separatorColor
			};
			listSavedNetworks.SetBinding(ListView.ItemsSourceProperty, "SavedNetworksList");
			var savedNetworksItemTemplate = new DataTemplate();
			var savedNetworksTemplateLoader = new SavedNetworksTemplateLoader
			{
				parentValues = new object[] { savedNetworksItemTemplate, listSavedNetworks, savedNetworksSection, scrollContent, scrollView, rootLayout, this },
				root = this
			};
			((IDataTemplate)savedNetworksItemTemplate).LoadTemplate = savedNetworksTemplateLoader.LoadDataTemplate;
			listSavedNetworks.ItemTemplate = savedNetworksItemTemplate;
			listSavedNetworks.Footer = new Label();
			var savedNetworksTapBehavior = new EventToCommandBehavior { Converter = itemTappedConverter };
			savedNetworksTapBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
			savedNetworksTapBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ConnectToWifiCommand");
			listSavedNetworks.Behaviors.Add(savedNetworksTapBehavior);
			savedNetworksSection.Children.Add(listSavedNetworks);
			scrollContent.Children.Add(savedNetworksSection);

			// Available networks header
			var availableNetworksHeader = new StackLayout { Orientation = StackOrientation.Horizontal, Style = stackSectionStyle };
			availableNetworksHeader.SetBinding(VisualElement.IsVisibleProperty, "IsWifiOn");
			var availableNetworksTitle = new LabelAutoSize { Style = titleStyle };
			availableNetworksTitle.SetBinding(Label.TextProperty, "TitleAvailableNetworks");
			availableNetworksHeader.Children.Add(availableNetworksTitle);
			var scanningIndicator = new ActivityIndicator
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.End,
				Margin = new Thickness(10, 0, 0, 0),
				HeightRequest = 18,
				WidthRequest = 18,
				Color = (Color)new OnPlatform<Color> { Android = Color.FromHex("#009DD6") }
			};
			scanningIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsScanning");
			availableNetworksHeader.Children.Add(scanningIndicator);
			scrollContent.Children.Add(availableNetworksHeader);

			// Available networks
			var availableNetworksSection = new StackLayout { Margin = new Thickness(0, 0, 0, 0) };
			availableNetworksSection.SetBinding(VisualElement.IsVisibleProperty, "ShowAvailableNetworks");
			availableNetworksSection.SetBinding(VisualElement.IsEnabledProperty, "IsUiEnabled");
			availableNetworksSection.Children.Add(new BoxView { Style = boxSeparatorStyle });
			listAvailableNetworks = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				SelectionMode = ListViewSelectionMode.None,
				VerticalScrollBarVisibility = ScrollBarVisibility.Never,
				SeparatorColor = separatorColor
			};
			listAvailableNetworks.SetBinding(ListView.ItemsSourceProperty, "AvailableNetworksList");
			var availableNetworksItemTemplate = new DataTemplate();
			var availableNetworksTemplateLoader = new AvailableNetworksTemplateLoader
			{
				parentValues = new object[] { availableNetworksItemTemplate, listAvailableNetworks, availableNetworksSection, scrollContent, scrollView, rootLayout, this },
				root = this
			};
			((IDataTemplate)availableNetworksItemTemplate).LoadTemplate = availableNetworksTemplateLoader.LoadDataTemplate;
			listAvailableNetworks.ItemTemplate = availableNetworksItemTemplate;
			var availableNetworksTapBehavior = new EventToCommandBehavior { Converter = itemTappedConverter };
			availableNetworksTapBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
			availableNetworksTapBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ConnectToWifiCommand");
			listAvailableNetworks.Behaviors.Add(availableNetworksTapBehavior);
			listAvailableNetworks.Footer = new Label();
			availableNetworksSection.Children.Add(listAvailableNetworks);
			scrollContent.Children.Add(availableNetworksSection);

			scrollView.Content = scrollContent;
			rootLayout.Children.Add(scrollView);
			Content = rootLayout;
		}
	}
}
