// Stand-in for Xamarin.Forms.Platform.Android's Forms class and platform services: Forms.Init makes the Android
// main looper the Forms UI thread, with timers, an animation ticker, named sizes, device info, the system
// resources and an app storage folder, and registers the renderers the assemblies export.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Forms.Init makes the Android main looper the Forms UI thread, installs fixed platform
    /// services and device info, and registers exported renderers. A repeated call only replaces
    /// the stored activity context.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        static Context context;

        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context => context;

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            context = activity;
            if (IsInitialized)
                return;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            // The idiom is always Phone here, while Forms on Android picks Tablet for wide
            // screens.
            Device.SetIdiom(TargetIdiom.Phone);
            // The system resources are an empty dictionary here, without the Device.Styles entries
            // that Forms' own provider fills.
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        class ResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>A phone screen of 1080 x 2160 pixels at 420 dpi, held upright.</summary>
        class AndroidDeviceInfo : DeviceInfo
        {
            public AndroidDeviceInfo()
            {
                CurrentOrientation = DeviceOrientation.Portrait;
            }

            /// <summary>
            /// The screen is fixed here, unlike Forms, which reads the display: 1080 / 2.625 gives
            /// about 411.4 by 822.9 units.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 2160);

            public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 2160 / ScalingFactor);

            public override double ScalingFactor => 2.625;
        }

        /// <summary>Sends the animation signals on the UI thread about 60 times a second while animations run.</summary>
        class AndroidTicker : Ticker
        {
            Timer timer;
            int pending;

            protected override void EnableTimer()
            {
                timer ??= new Timer(_ =>
                {
                    if (Interlocked.Exchange(ref pending, 1) == 0)
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            pending = 0;
                            SendSignals();
                        });
                }, null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        class AndroidPlatformServices : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();

            /// <summary>The activity last given to Forms.Init.</summary>
            Context context => Forms.context;

            Handler MainHandler => new Handler(Looper.MainLooper ?? throw new InvalidOperationException("The main looper is not running"));

            public bool IsInvokeRequired => Looper.MainLooper?.IsCurrentThread != true;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// Always Light here; Forms reads the device's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => MainHandler.Post(action);

            public Ticker CreateTicker() => new AndroidTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

            /// <summary>Android's text sizes in scaled pixels.</summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Title: return 24;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

            public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage(context.FilesDir.AbsolutePath);

            /// <summary>Another app opens the address: the OS prints it.</summary>
            public void OpenUriAction(Uri uri)
            {
                context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())).AddFlags(ActivityFlags.NewTask));
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                long delay = (long)interval.TotalMilliseconds;
                void Tick()
                {
                    if (callback())
                        MainHandler.PostDelayed(Tick, delay);
                }
                MainHandler.PostDelayed(Tick, delay);
            }

            public void QuitApplication()
            {
                (context as global::Android.App.Activity)?.Finish();
            }

            /// <summary>A native view's size: a line of text at the element's font size, or a 40 x 40 touch target.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // This is an estimate from the text, where Forms measures the native view: "Hello"
                // at 14 gives 5 * 14 * 0.55 = 38.5 wide, capped by the width constraint, and 14 *
                // 1.4 = 19.6 high.
                string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? (view as Editor)?.Text;
                double fontSize = (view as IFontElement)?.FontSize ?? 14;
                var size = text == null ? new Size(40, 40) : new Size(Math.Min(text.Length * fontSize * 0.55, widthConstraint), fontSize * 1.4);
                return new SizeRequest(size);
            }
        }

        /// <summary>The app's isolated storage: a folder under its files folder.</summary>
        class AppStorage : IIsolatedStorageFile
        {
            readonly string root;

            public AppStorage(string root)
            {
                this.root = Path.Combine(root, ".isolated");
                Directory.CreateDirectory(this.root);
            }

            string Full(string path) => Path.Combine(root, path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
