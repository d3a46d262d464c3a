/*
 * A Button subclass with no members; it behaves exactly as Button.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    public class MenuButton : Button
    {
        public MenuButton()
        {
        }
    }
}
