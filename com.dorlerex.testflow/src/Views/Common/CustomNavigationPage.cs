/*
 * Navigation page that always starts with DefaultBarColor as its bar background and takes its bar
 * text color from the caller; the other two colors are exposed for pages to use.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace Ralsanex.TestFlowNGMobile.App.Views.Common
{
    public class CustomNavigationPage : NavigationPage
    {
        public static readonly Color DefaultBarColor = Color.FromHex("#0069AA");
        public static readonly Color AlternateBarColor = Color.FromHex("#00AEEF");
        public static readonly Color SelectedBarColor = Color.DarkGray;

        public CustomNavigationPage(Page root, Color barTextColor) : base(root)
        {   
            BarBackgroundColor = DefaultBarColor;
            BarTextColor = barTextColor;
        }
    }
}
