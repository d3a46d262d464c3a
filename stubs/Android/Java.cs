// Stand-in for the Java types of Mono.Android (Java.Lang.Object, Java.IO.File): plain .NET objects and files of this machine.
using System;
using System.IO;

namespace Java.Lang
{
    /// <summary>Base of the Java-backed objects; here only a disposable .NET object.</summary>
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Java.IO
{
    /// <summary>A path on this machine's file system.</summary>
    public class File : Java.Lang.Object
    {
        readonly string path;

        public File(string path)
        {
            this.path = path;
        }

        public string Name => System.IO.Path.GetFileName(path.TrimEnd('/'));

        public string AbsolutePath => System.IO.Path.GetFullPath(path);

        public bool Exists() => System.IO.File.Exists(path) || Directory.Exists(path);

        public bool Mkdirs()
        {
            if (Directory.Exists(path))
                return false;
            Directory.CreateDirectory(path);
            return true;
        }

        /// <summary>Adds read permission for everyone (owner only when ownerOnly is true).</summary>
        public bool SetReadable(bool readable)
        {
            if (!System.IO.File.Exists(path) || OperatingSystem.IsWindows())
                return false;
            var mode = System.IO.File.GetUnixFileMode(path);
            var read = UnixFileMode.UserRead | UnixFileMode.GroupRead | UnixFileMode.OtherRead;
            System.IO.File.SetUnixFileMode(path, readable ? mode | read : mode & ~read);
            return true;
        }

        public override string ToString() => path;
    }
}
