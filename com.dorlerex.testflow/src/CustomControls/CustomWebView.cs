using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    /// <summary>
    /// A web view that shows the document at Uri in the platform's document viewer.
    /// </summary>
    public class CustomWebView : WebView
    {
        public string Uri { get; set; }
    }
}
