/*
 * Android renderer that shows a custom web view's document in the pdf.js viewer bundled with the
 * app, loading viewer.html from the assets with the element's Uri as the file query value.
 */
namespace Ralsanex.TestFlowNGMobile.App.Android.CustomControlRenderer
{
    public class CustomWebViewRenderer : Xamarin.Forms.Platform.Android.WebViewRenderer
    {
        public CustomWebViewRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.WebView> elementChangedEventArgs)
        {
            base.OnElementChanged(elementChangedEventArgs);

            if (elementChangedEventArgs.NewElement != null)
            {
                CustomControls.CustomWebView element = (Element as CustomControls.CustomWebView);

                Control.Settings.AllowUniversalAccessFromFileURLs = true;
                // The Uri is URL-encoded so characters such as & or ? stay inside the file
                // parameter and do not split the viewer's query string.
                Control.LoadUrl(string.Format("file:///android_asset/pdfjs/web/viewer.html?file={0}", System.Net.WebUtility.UrlEncode(element.Uri)));
            }
        }
    }
}
