using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
    /// <summary>
    /// Row of a Wi-Fi network list; it can show a disclosure indicator.
    /// </summary>
    public class WifiViewCell : ViewCell
    {
        public static readonly BindableProperty ShowDisclosureProperty =
            BindableProperty.Create("ShowDisclosure", typeof(bool), typeof(WifiViewCell), false);

        public bool ShowDisclosure
        {
            get { return (bool)GetValue(ShowDisclosureProperty); }
            set { SetValue(ShowDisclosureProperty, value); }
        }
    }
}
