/*
 * Adds nothing to ImageCell in shared code; only its distinct type differs.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
    public class NavigationImageCell : ImageCell
    {
        public NavigationImageCell()
        {
        }
    }
}
