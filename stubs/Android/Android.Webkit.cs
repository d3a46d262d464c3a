// Stand-in for Android.Webkit of Mono.Android: a web view that loads addresses and reports the page finished to
// its client. It has no HTML engine: scripts are not run (their callback gets no value) and it draws nothing; of a
// page of the app's assets (file:///android_asset/...) it reads the title.
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;
using Android.OS;
using Android.Runtime;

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

        /// <summary>The loaded page's title; null when no page of the app's assets was loaded.</summary>
        public string Title { get; private set; }

        public int ScrollY { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void LoadUrl(string url)
        {
            Url = url;
            Title = AssetTitle(url);
            RunOnUi(() => client?.OnPageFinished(this, url));
        }

        static string AssetTitle(string url)
        {
            const string assets = "file:///android_asset/";
            if (url == null || !url.StartsWith(assets))
                return null;
            string path = Path.Combine(HostDevice.AssetsDirectory, WebUtility.UrlDecode(url.Substring(assets.Length).Split('?', '#')[0]));
            if (!File.Exists(path))
                return null;
            var title = Regex.Match(File.ReadAllText(path), "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value.Trim()) : null;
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
