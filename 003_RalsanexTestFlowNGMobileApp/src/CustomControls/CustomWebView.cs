using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    /// <summary>
    /// A web view that shows the document at Uri in the platform's document viewer.
    /// </summary>
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create("Uri", typeof(string), typeof(CustomWebView), default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }
}
