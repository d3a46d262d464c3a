/*
 * An ImageCell subclass with no members, behaving exactly as ImageCell.
 */
using Xamarin.Forms;
using Ralsanex.TestFlowNG.ViewModels.Dashboard;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    public class NavigationImageCell : ImageCell
    {
    }
}
