/*
 * Builds, in code, the list cell for one Wi-Fi network. The cell is a horizontal row with the
 * network name, a lock icon whose visibility comes from a converter, and a signal-strength image
 * picked by another converter. Styles and converters are looked up by key, first in the resources
 * of the elements in parentValues and then in the application resources.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    public partial class WifiSettingsPage : ContentPage, Common.IGoBackPage
    {
        private sealed partial class WifiNetworkCellTemplate
        {
            internal object LoadDataTemplate()
            {
                var cell = new Controls.WifiViewCell();
                cell.SetValue(Controls.WifiViewCell.ShowDisclosureProperty, true);

                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };

                var ssidLabel = new Label();
                ssidLabel.SetBinding(Label.TextProperty, "Ssid");
                ssidLabel.Style = (Style)FindResource("LabelSsid");
                layout.Children.Add(ssidLabel);

                var securedImage = new Image
                {
                    Source = ImageSource.FromFile("wifi_lock.png"),
                    Style = (Style)FindResource("ImageStyleSecured")
                };
                // Path "." binds to the whole network item, so the converter receives the item
                // itself rather than one property.
                securedImage.SetBinding(VisualElement.IsVisibleProperty, ".",
                    converter: (IValueConverter)FindResource("WifiLockToImageConverter"));
                layout.Children.Add(securedImage);

                var strengthImage = new Image();
                strengthImage.SetBinding(Image.SourceProperty, ".",
                    converter: (IValueConverter)FindResource("WifiStrengthToImageConverter"));
                strengthImage.Style = (Style)FindResource("ImageStyleStrength");
                layout.Children.Add(strengthImage);

                cell.View = layout;
                return cell;
            }

            private object FindResource(string key)
            {
                // Parents are searched in the order held by parentValues. The first VisualElement
                // holding the key wins, so a key defined in several places resolves to the
                // earliest match.
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null &&
                            element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                if (Application.Current?.Resources != null &&
                    Application.Current.Resources.TryGetValue(key, out var applicationValue))
                    return applicationValue;

                // A missing key returns null. The casts at the call sites pass that null through,
                // which leaves the style unset or the binding without a converter.
                return null;
            }
        }
    }
}
