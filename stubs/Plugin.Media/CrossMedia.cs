// Stand-in for the Xam.Plugin.Media package: the console has no camera or gallery, so a photo
// taken or picked is the path of an image file typed on the console (an empty line cancels). The
// line is read on the calling thread, before the call returns.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        Task<bool> Initialize();

        Task<MediaFile> PickPhotoAsync();

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public class StoreCameraMediaOptions
    {
        public bool RotateImage { get; set; } = true;
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        private static readonly Lazy<IMedia> Implementation = new Lazy<IMedia>(() => new ConsoleMedia());

        public static IMedia Current => Implementation.Value;
    }

    internal class ConsoleMedia : IMedia
    {
        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> PickPhotoAsync() => Task.FromResult(AskForPhoto("pick a photo"));

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(AskForPhoto("take a photo"));

        private static MediaFile AskForPhoto(string what)
        {
            Console.WriteLine($"[Media] {what}: type the path of an image file (empty line cancels)");
            string path = Console.ReadLine()?.Trim().Trim('"');
            if (string.IsNullOrEmpty(path))
            {
                Console.WriteLine("[Media] cancelled");
                return null;
            }
            if (!File.Exists(path))
            {
                Console.WriteLine($"[Media] no such file: {path}; cancelled");
                return null;
            }
            return new MediaFile(System.IO.Path.GetFullPath(path));
        }
    }
}
