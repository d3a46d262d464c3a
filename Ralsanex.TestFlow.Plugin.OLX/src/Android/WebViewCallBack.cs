using System;

namespace Ralsanex.TestFlow.Plugin.OLX.Android
{
    /// <summary>
    /// Web view client that tells when a page has finished loading.
    /// </summary>
    public class WebViewCallBack : global::Android.Webkit.WebViewClient
    {
        public event EventHandler LoadFinished;

        public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
            LoadFinished?.Invoke(this, EventArgs.Empty);
        }
    }
}
