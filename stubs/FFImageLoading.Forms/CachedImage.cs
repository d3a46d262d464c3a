// Stand-in for the Xamarin.FFImageLoading.Forms package: CachedImage is an Image that says how its
// source is cached; the console host shows images by their source, so nothing is decoded here.
using Xamarin.Forms;

namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Memory = 0
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public FFImageLoading.Cache.CacheType? CacheType { get; set; }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        /// <summary>
        /// Called once before the first CachedImage is shown. The console host draws no images,
        /// so there is no renderer to register.
        /// </summary>
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}
