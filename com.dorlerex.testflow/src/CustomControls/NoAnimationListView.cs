/*
 * A ListView subclass adding only NativeControl, a plain CLR property rather than a bindable one.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    public class NoAnimationListView : ListView
    {
        public NoAnimationListView()
        {
        }

        public object NativeControl { get; set; }
    }
}
