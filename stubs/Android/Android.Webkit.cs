// Stand-in for Android.Webkit of Mono.Android: a web view that loads addresses and reports the page finished to
// its client. It has no HTML engine: scripts are not run (their callback gets no value) and it draws nothing.
using Android.Content;
using Android.OS;

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    public class WebView : Views.View
    {
        WebViewClient client;

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        public int ScrollY { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void LoadUrl(string url)
        {
            Url = url;
            RunOnUi(() => client?.OnPageFinished(this, url));
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            RunOnUi(() => resultCallback?.OnReceiveValue(null));
        }

        public void ScrollTo(int x, int y) => ScrollY = y;

        static void RunOnUi(System.Action action)
        {
            if (Looper.MainLooper != null)
                new Handler(Looper.MainLooper).Post(action);
            else
                action();
        }
    }
}
