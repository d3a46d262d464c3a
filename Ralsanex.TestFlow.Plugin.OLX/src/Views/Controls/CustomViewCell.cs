/*
 * Declares a ViewCell subclass with no members, inheriting all ViewCell behavior.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
    public class CustomViewCell : ViewCell
    {
    }
}
