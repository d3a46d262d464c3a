/*
 * Navigation page whose root is the launch page resolved from the factory, with the bar colours
 * set on it. Whenever a page is removed from the stack and implements IGoBackPage, its GoBack runs
 * before the base class handles the removal.
 */
using Ralsanex.TestFlow.Plugin.Opm.Views;
using Ralsanex.TestFlow.Plugin.Opm.Views.Common;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.TestFlow
{
    public sealed class OpmNavigationPage : NavigationPage
    {
        internal OpmNavigationPage(Factory factory) : base(factory.Get<OpmLaunchPage>())
        {
            BarBackgroundColor = Color.FromHex("#0069AA");
            BarTextColor = Color.White;
        }

        protected override void OnChildRemoved(Element child, int oldLogicalIndex)
        {
            (child as IGoBackPage)?.GoBack();
            base.OnChildRemoved(child, oldLogicalIndex);
        }
    }

}
