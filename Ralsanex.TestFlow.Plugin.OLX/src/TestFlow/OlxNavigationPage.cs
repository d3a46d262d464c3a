/*
 * Navigation root that starts at HomePage taken from the factory and uses fixed bar colors; when a
 * child page implementing IGoBackPage is removed, its GoBack runs before the base removal
 * handling.
 */
using Xamarin.Forms;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Ralsanex.TestFlow.Plugin.OLX.Views;

namespace Ralsanex.TestFlow.Plugin.OLX.TestFlow
{
    public class OlxNavigationPage : NavigationPage
    {
        public OlxNavigationPage(Factory factory)
          : base(factory.Get<HomePage>())
        {
            BarBackgroundColor = Color.FromHex("#0069AA");
            BarTextColor = Color.White;
        }

        protected override void OnChildRemoved(Element child, int oldLogicalIndex)
        {
            if (child is IGoBackPage goBackPage)
            {
                goBackPage.GoBack();
            }

            base.OnChildRemoved(child, oldLogicalIndex);
        }
    }
}
