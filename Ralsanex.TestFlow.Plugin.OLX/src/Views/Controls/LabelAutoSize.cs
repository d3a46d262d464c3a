/*
 * Adds nothing to Label in shared code; only its distinct type differs.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
    public class LabelAutoSize : Label
    {
        public LabelAutoSize()
        {
        }
    }
}
