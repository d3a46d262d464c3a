/*
 * Builds a DataTemplate that shows each Wi-Fi item as a horizontal row with its SSID, a lock icon,
 * a strength icon and a delete button, wrapped in a WifiViewCell. Styles and converters are read
 * from the page's Resources as each cell is created, so those keys must exist by then.
 */
using Ralsanex.TestFlow.Plugin.OLX.Models;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WifiSettingsPage : ContentPage, IGoBackPage
    {
        /// <summary>
        /// Each read of this property returns a new DataTemplate, and its lambda runs once for
        /// every cell created.
        /// </summary>
        private DataTemplate WifiSettingsDataTemplate => new DataTemplate(() =>
        {
            // Create views with bindings for displaying each property.
            Label ssid = new Label()
            {
                Style = (Style)Resources["LabelSsid"]
            };
            ssid.SetBinding(Label.TextProperty, "Ssid");

            // The icons bind to the whole item, so their converters receive all of it. The delete
            // button sends that item as its parameter. Its command comes from the element named
            // WifiSettings, because the cell's own context is the item.
            var stackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children = {
                    ssid,
                    new Image()
                    {
                        Source = ImageSource.FromFile("wifi_lock.png"),
                        Style = (Style)Resources["ImageStyleSecured"]
                    }.Assign(i => i.SetBinding(Image.IsVisibleProperty, new Binding(".",converter: (IValueConverter)Resources["WifiLockToImageConverter"]))),
                    new Image()
                    {
                        Style = (Style)Resources["ImageStyleStrength"]
                    }.Assign(i => i.SetBinding(Image.SourceProperty, new Binding(".", converter: (IValueConverter)Resources["WifiStrengthToImageConverter"]))),
                    new ImageButton()
                    {
                        Source = ImageSource.FromFile("ic_Delete.png"),
                        Style = (Style)Resources["ImageButtonStyle"]
                    }.Assign(i => i.SetBinding(ImageButton.CommandParameterProperty, new Binding(".")))
                    .Assign(id => id.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ForgetSavedWifiCommand", source: this.FindByName<Element>("WifiSettings")))),

                }
            };

            //Return an assembled ViewCell.
            return new Controls.WifiViewCell
            {
                View = stackLayout
            };
        });
    }
}
