/*
 * Adds nothing to Frame in shared code; only its distinct type differs.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
    public class LessShadowFrame : Frame
    {
        public LessShadowFrame()
        {
        }
    }
}
