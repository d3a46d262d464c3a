/*
 * List view for test lines that lets each row size to its content.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    public class TestLineListView : ListView
    {
        public TestLineListView() 
        {
            HasUnevenRows = true;
        }
    }
}
