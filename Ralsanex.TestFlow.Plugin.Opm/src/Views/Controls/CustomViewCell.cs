/*
 * An empty ViewCell subclass that adds a distinct type with no new behaviour.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Controls
{
    public class CustomViewCell : ViewCell
    {
    }
}
