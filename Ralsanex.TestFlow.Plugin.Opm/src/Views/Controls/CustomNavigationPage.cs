/*
 * Wraps a root page in a navigation page whose bar always takes DefaultBarColor, while each caller
 * chooses the bar text color.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Controls
{
	public class CustomNavigationPage : NavigationPage
	{
		public static readonly Color DefaultBarColor = Color.FromHex("#0069AA");
		public static readonly Color AlternateBarColor = Color.FromHex("#00AEEF");
		public CustomNavigationPage(Page root, Color barTextColor): base(root)
		{
			this.BarBackgroundColor = DefaultBarColor;
			this.BarTextColor = barTextColor;
		}
	}
}
