/*
 * Declares an Entry subclass with no members, inheriting all Entry behavior.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
    public class BorderlessEntry : Entry
    {
    }
}
