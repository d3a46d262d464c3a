/*
 * Empty ContentView that serves as the root content of the modal host page.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.ManualResult
{
    public class BaseManualResultView : ContentView
    {
        public BaseManualResultView()
        {
        }
    }
}
