// The phone: starts the UI thread (Android's main looper), installs the app (the folder of its assembly, by default
// 003's build output), creates its [Activity(MainLauncher = true)] activity and runs its life cycle, then reads
// commands from standard input, one a line, and after each one prints the screen once the UI thread is idle.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using Android.App;

namespace AndroidHost
{
    public static class Program
    {
        const string AppAssemblyName = "com.dorlerex.testflow";

        public static int Main(string[] args)
        {
            string appPath = args.Length > 0 ? args[0] : FindApp();
            if (appPath == null || !File.Exists(appPath))
            {
                Console.Error.WriteLine("App not found: build 003 (" + AppAssemblyName + ".dll) or give its path as the first argument.");
                return 2;
            }
            var app = Install(Path.GetFullPath(appPath));
            var activity = app.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (activity == null)
            {
                Console.Error.WriteLine("No [Activity(MainLauncher = true)] in " + app.GetName().Name);
                return 2;
            }
            var phone = new Phone(Console.Out);
            phone.Start(activity);
            string line;
            while (phone.Running && (line = Console.In.ReadLine()) != null)
                phone.Run(line);
            phone.Stop();
            // As the OS does once the app is closed: threads it leaves running do not keep the phone on.
            Environment.Exit(0);
            return 0;
        }

        /// <summary>
        /// The app's assembly; its dependencies, managed and native, come from its own folder as its deps.json
        /// lays them out (003 copies its packages there), else from the folder itself.
        /// </summary>
        static Assembly Install(string path)
        {
            string folder = Path.GetDirectoryName(path);
            var resolver = new AssemblyDependencyResolver(path);
            AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                string candidate = resolver.ResolveAssemblyToPath(name) ?? Path.Combine(folder, name.Name + ".dll");
                return File.Exists(candidate) ? context.LoadFromAssemblyPath(candidate) : null;
            };
            AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) =>
            {
                string candidate = resolver.ResolveUnmanagedDllToPath(name);
                return candidate != null && File.Exists(candidate) ? NativeLibrary.Load(candidate) : IntPtr.Zero;
            };
            return AssemblyLoadContext.Default.LoadFromAssemblyPath(path);
        }

        /// <summary>Beside the host, else 003's build output found from the host's folder upwards.</summary>
        static string FindApp()
        {
            string here = Path.Combine(AppContext.BaseDirectory, AppAssemblyName + ".dll");
            if (File.Exists(here))
                return here;
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var bin = new DirectoryInfo(Path.Combine(dir.FullName, "com.dorlerex.testflow", "bin"));
                if (bin.Exists)
                    return bin.GetFiles(AppAssemblyName + ".dll", SearchOption.AllDirectories).OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()?.FullName;
            }
            return null;
        }
    }
}
