/*
 * Root navigation page, starting on the HomePage resolved from the factory and styled with a blue
 * bar and white text, that lets removed pages react through IGoBackPage.
 */
using Ralsanex.TestFlow.Plugin.OLX.Views;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.TestFlow
{
    public sealed class OlxNavigationPage : NavigationPage
    {
        public OlxNavigationPage(Factory factory) : base(factory.Get<HomePage>())
        {
            BarBackgroundColor = Color.FromHex("#0069AA");
            BarTextColor = Color.White;
        }

        protected override void OnChildRemoved(Element child, int oldLogicalIndex)
        {
            // A page leaving the navigation stack gets its GoBack call before the base class
            // handles the removal.
            if (child is IGoBackPage page)
            {
                page.GoBack();
            }

            base.OnChildRemoved(child, oldLogicalIndex);
        }
    }
}
