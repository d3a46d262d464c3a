/*
 * Builds, in code, the row template for the page's list of saved Wi‑Fi networks. Each row shows
 * the network's Ssid, a lock icon, a signal-strength image and a delete button. Styles and
 * converters for these come from the page's resources first, then the application's.
 */
using Ralsanex.TestFlow.Plugin.OLX.Domain.Constants;
using Ralsanex.TestFlow.Plugin.OLX.DomainServices.Interfaces.Settings;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Ralsanex.TestFlow.Plugin.OLX.Views.Controls;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WifiSettingsPage : ContentPage, IGoBackPage
    {
        #region --- Construction ------------------------------------------------------------------------------------------

        /// <summary>
        ///     Inizializza un nuovo <see cref="WifiSettingsPage" />
        /// </summary>
        public WifiSettingsPage()
        {
            InitializeComponent();
            // This runs after InitializeComponent because it reads listSavedNetworks and
            // WifiSettings, which that call creates.
            listSavedNetworks.ItemTemplate = CreateSavedNetworkTemplate();
        }

        #endregion

        #region --- Layout ------------------------------------------------------------------------------------------------

        /// <summary>
        ///     Crea il template delle reti salvate
        /// </summary>
        private DataTemplate CreateSavedNetworkTemplate()
        {
            // The factory runs once for each row, so every row gets its own controls and repeats
            // the resource lookups.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout { Orientation = StackOrientation.Horizontal };

                var ssidLabel = new Label();
                ssidLabel.SetBinding(Label.TextProperty, new Binding("Ssid"));
                ssidLabel.Style = GetResource<Style>("LabelSsid");
                layout.Children.Add(ssidLabel);

                var lockImage = new Image { Source = "wifi_lock.png" };
                lockImage.Style = GetResource<Style>("ImageStyleSecured");
                // The "." path passes the whole network item to the converter, which decides
                // whether the lock shows.
                lockImage.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding(".", converter: GetResource<IValueConverter>("WifiLockToImageConverter")));
                layout.Children.Add(lockImage);

                var strengthImage = new Image();
                strengthImage.SetBinding(Image.SourceProperty,
                    new Binding(".", converter: GetResource<IValueConverter>("WifiStrengthToImageConverter")));
                strengthImage.Style = GetResource<Style>("ImageStyleStrength");
                layout.Children.Add(strengthImage);

                var forgetButton = new ImageButton { Source = "ic_Delete.png" };
                forgetButton.Style = GetResource<Style>("ImageButtonStyle");
                forgetButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                // A row's binding context is its network item, so the command is read from the
                // binding context of the WifiSettings element instead. The row's item goes in as
                // the parameter.
                forgetButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.ForgetSavedWifiCommand", source: WifiSettings));
                layout.Children.Add(forgetButton);

                return new WifiViewCell { View = layout };
            });
        }

        /// <summary>
        ///     Restituisce la risorsa con la chiave indicata
        /// </summary>
        private T GetResource<T>(string key)
        {
            object value;
            // Page resources win over application resources. A key found in neither gives
            // default(T), which is null for Style and IValueConverter. A stored value of another
            // type makes the cast throw.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return (T)value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return (T)value;
            return default(T);
        }

        #endregion
    }
}
