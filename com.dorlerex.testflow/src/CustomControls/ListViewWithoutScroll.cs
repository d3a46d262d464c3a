using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    //this custom list view is used to fix the height of the view to the content and let the entire page view scroll
    public class ListViewWithoutScroll : ListView
    {
        /// <summary>
        /// Adds no behaviour of its own and acts only as a distinct type.
        /// </summary>
        public ListViewWithoutScroll()
        {
        }
    }
}
