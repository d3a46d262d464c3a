// Stand-in for the Xamarin.Plugin.FilePicker package: the console has no file picker, so the file
// picked is a path typed on the console (an empty line cancels). The line is read on the calling
// thread, before the call returns.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public interface IFilePicker
    {
        Task<FileData> PickFile();
    }

    public class FileData
    {
        public FileData(string filePath)
        {
            FilePath = filePath;
            FileName = Path.GetFileName(filePath);
        }

        public string FilePath { get; }

        public string FileName { get; }

        public Stream GetStream() => File.OpenRead(FilePath);
    }
}

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        private static readonly Lazy<IFilePicker> Implementation = new Lazy<IFilePicker>(() => new ConsoleFilePicker());

        public static IFilePicker Current => Implementation.Value;
    }

    internal class ConsoleFilePicker : IFilePicker
    {
        public Task<FileData> PickFile()
        {
            Console.WriteLine("[FilePicker] pick a file: type its path (empty line cancels)");
            string path = Console.ReadLine()?.Trim().Trim('"');
            if (string.IsNullOrEmpty(path))
            {
                Console.WriteLine("[FilePicker] cancelled");
                return Task.FromResult<FileData>(null);
            }
            if (!File.Exists(path))
            {
                Console.WriteLine($"[FilePicker] no such file: {path}; cancelled");
                return Task.FromResult<FileData>(null);
            }
            return Task.FromResult(new FileData(Path.GetFullPath(path)));
        }
    }
}
