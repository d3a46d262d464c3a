using Ralsanex.Opm.Core.Host;

namespace Ralsanex.TestFlow.Plugin.Opm.Android
{
    internal class HostEnvironment : IHostEnvironment
    {
        /// <summary>
        /// Internal cache directory of the app: known meters and their cached results are kept
        /// there.
        /// </summary>
        public string CacheFilesDirectory => global::Android.App.Application.Context.CacheDir.AbsolutePath;
    }
}
