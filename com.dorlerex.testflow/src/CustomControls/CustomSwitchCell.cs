/*
 * A SwitchCell subclass whose empty constructor adds nothing beyond the base cell.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    public class CustomSwitchCell : SwitchCell
    {
        public CustomSwitchCell()
        {
        }
    }
}
