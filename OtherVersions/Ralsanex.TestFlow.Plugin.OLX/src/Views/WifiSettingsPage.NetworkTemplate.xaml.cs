/*
 * Builds the row template for a page's wifi network list and looks up the styles and converters it
 * needs by key. Each row shows the network's Ssid, a lock image whose visibility comes from a
 * converter, and a signal image picked by another converter.
 */
using Ralsanex.Olx.Core.Ble;
using Ralsanex.TestFlow.Plugin.OLX.Component;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WifiSettingsPage : ContentPage, Common.IGoBackPage
    {
        // Row template of the wifi network list: name, secured icon and signal strength icon.
        private DataTemplate CreateWifiNetworkTemplate()
        {
            // The factory runs once for each cell the list creates, so every row gets its own
            // controls and bindings.
            return new DataTemplate(() =>
            {
                var cell = new WifiViewCell();
                cell.SetValue(WifiViewCell.ShowDisclosureProperty, true);

                var layout = new StackLayout { Orientation = StackOrientation.Horizontal };

                var ssidLabel = new Label();
                ssidLabel.SetBinding(Label.TextProperty, "Ssid");
                ssidLabel.Style = (Style)FindStaticResource("LabelSsid");
                layout.Children.Add(ssidLabel);

                var lockImage = new Image();
                lockImage.Source = ImageSource.FromFile("wifi_lock.png");
                lockImage.Style = (Style)FindStaticResource("ImageStyleSecured");
                lockImage.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding(".", converter: (IValueConverter)FindStaticResource("WifiLockToImageConverter")));
                layout.Children.Add(lockImage);

                var strengthImage = new Image();
                strengthImage.SetBinding(Image.SourceProperty,
                    new Binding(".", converter: (IValueConverter)FindStaticResource("WifiStrengthToImageConverter")));
                strengthImage.Style = (Style)FindStaticResource("ImageStyleStrength");
                layout.Children.Add(strengthImage);

                cell.View = layout;
                return cell;
            });
        }

        private object FindStaticResource(string key)
        {
            // Page resources are checked first, so a page entry overrides an application entry
            // with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            // A null result casts cleanly to Style or IValueConverter, so a missing key leaves
            // that control unstyled or unconverted instead of throwing.
            return null;
        }
    }
}
