/*
 * Builds, in code, the cell for each row of the device list: name and last-connection text on the
 * left, and on the right a signal image or a busy spinner. Each control binds to the row item's
 * Name, LastConnection, LastConnectionTimestamp, Rssi or IsConnecting properties. Styles,
 * converters and sizes come from FindResource, which tries the view's resources before the
 * application's. The nested template class passes row creation back to its root view, so root must
 * be set before LoadDataTemplate runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralsanex.TestFlow.Plugin.Opm.Views.Controls;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
	public partial class DeviceListView : ContentView {

		/// <summary>
		/// Each call builds a fresh control tree, so no two rows share controls.
		/// </summary>
		private object CreateDeviceCell()
		{
			var rowLayout = new StackLayout
			{
				BackgroundColor = Color.White,
				Orientation = StackOrientation.Horizontal,
				Margin = new Thickness(20d, 5d, 20d, 0d),
				Spacing = 0d,
				Padding = new Thickness(0d, 0d, 0d, 20d)
			};
			// The (double) cast unboxes, so the resource must be a boxed double exactly; an int
			// resource would throw InvalidCastException.
			rowLayout.HeightRequest = (double)FindResource("ListRowHeight");

			var infoLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Spacing = 0d
			};

			var nameLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Spacing = 0d
			};

			var nameLabel = new LabelAutoSize();
			nameLabel.SetBinding(Label.TextProperty, "Name");
			nameLabel.Style = (Style)FindResource("Name");
			nameLabel.AutomationId = "Name";
			nameLayout.Children.Add(nameLabel);
			infoLayout.Children.Add(nameLayout);

			var connectionLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0d,
				Padding = new Thickness(0d, 0d, 10d, 0d)
			};

			var lastConnectionLabel = new LabelAutoSize();
			lastConnectionLabel.SetBinding(Label.TextProperty, "LastConnection");
			lastConnectionLabel.Style = (Style)FindResource("LastConnection");
			// Both this label and the timestamp label bind IsVisible to LastConnectionTimestamp
			// through the same converter, so they show or hide together.
			lastConnectionLabel.SetBinding(VisualElement.IsVisibleProperty,
				new Binding("LastConnectionTimestamp", converter: (IValueConverter)FindResource("ObjectToIsNotNullBooleanConverter")));
			connectionLayout.Children.Add(lastConnectionLabel);

			var timestampLabel = new LabelAutoSize();
			timestampLabel.SetBinding(Label.TextProperty,
				new Binding("LastConnectionTimestamp", converter: (IValueConverter)FindResource("DateTimeToFormattedString")));
			timestampLabel.Style = (Style)FindResource("LastConnection");
			timestampLabel.SetBinding(VisualElement.IsVisibleProperty,
				new Binding("LastConnectionTimestamp", converter: (IValueConverter)FindResource("ObjectToIsNotNullBooleanConverter")));
			connectionLayout.Children.Add(timestampLabel);
			infoLayout.Children.Add(connectionLayout);
			rowLayout.Children.Add(infoLayout);

			var signalLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			// signalLayout binds IsConnecting through InverseBoolean while busyLayout binds it
			// directly, so both right-hand areas switch on the same flag.
			signalLayout.SetBinding(VisualElement.IsVisibleProperty,
				new Binding("IsConnecting", converter: (IValueConverter)FindResource("InverseBoolean")));
			signalLayout.Margin = (Thickness)FindResource("SignalImageMargin");

			var signalImage = new Image();
			signalImage.SetBinding(Image.SourceProperty,
				new Binding("Rssi", converter: (IValueConverter)FindResource("RssiToImageConverter")));
			signalImage.HorizontalOptions = LayoutOptions.End;
			signalImage.AutomationId = "Rssi";
			// Width and height use the same value, giving a square image, for example 24 by 24 on
			// iOS.
			signalImage.HeightRequest = SignalImageSize();
			signalImage.WidthRequest = SignalImageSize();
			signalLayout.Children.Add(signalImage);
			rowLayout.Children.Add(signalLayout);

			var busyLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			busyLayout.SetBinding(VisualElement.IsVisibleProperty, "IsConnecting");
			// The -3 right margin lets the 30-unit spinner reach 3 units past its layout's right
			// edge.
			busyLayout.Margin = new Thickness(0d, 5d, -3d, 0d);

			var busyIndicator = new ActivityIndicator();
			busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsConnecting");
			busyIndicator.HeightRequest = 30d;
			busyIndicator.WidthRequest = 30d;
			// Android gets an explicit color built from components in the 0 to 1 range, with alpha
			// 1 (opaque); other platforms keep the default.
			busyIndicator.Color = Device.RuntimePlatform == Device.Android
				? new Color(0d, 0.615686297416687, 0.8392156958580017, 1d)
				: Color.Default;
			busyLayout.Children.Add(busyIndicator);
			rowLayout.Children.Add(busyLayout);

			var cell = new CustomViewCell();
			cell.View = rowLayout;
			return cell;
		}

		/// <summary>
		/// Returns 30 on Android, 24 on iOS and 0 on any other platform.
		/// </summary>
		private static double SignalImageSize()
		{
			switch (Device.RuntimePlatform)
			{
				case Device.Android:
					return 30d;
				case Device.iOS:
					return 24d;
				default:
					return 0d;
			}
		}

		/// <summary>
		/// Falls back to Application.Current.Resources when the view has no dictionary or lacks the
		/// key, so an application must be running.
		/// </summary>
		private object FindResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}

		/// <summary>
		/// Loader of the device row template: each row is built by the view's CreateDeviceCell.
		/// </summary>
		private sealed class DeviceItemTemplate
		{
			internal object[] parentValues;

			internal DeviceListView root;

			/// <summary>
			/// Serves as the row factory; a null root would throw NullReferenceException here.
			/// </summary>
			internal object LoadDataTemplate()
			{
				return root.CreateDeviceCell();
			}
		}
	}
}
