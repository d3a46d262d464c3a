/*
 * Appends one line per log entry to a file and drops entries below the minimum level. Each line
 * holds the local timestamp, level, tag, category and message in that order, joined by the
 * separator.
 */
#region References
using System;
using System.IO;
#endregion
namespace Ralsanex.Mvvm {
    /// <summary>
    /// Appends the entries at or above its level to a file, one line each, fields separated by the
    /// separator.
    /// </summary>
    public class FileWriter : ILogWriter {
        readonly string _path;
        readonly string _separator;
        readonly LogLevel _minLevel;
        readonly object _lock = new object();

        public FileWriter(string path, string separator, LogLevel minLevel) {
            _path = path;
            _separator = separator;
            _minLevel = minLevel;
        }

        public void Write(LogLevel logLevel, string category, string tag, string message) {
            // LogLevel runs Debug, Info, Error, Fatal, so a minimum of Error keeps only Error and
            // Fatal.
            if(logLevel < _minLevel) {
                return;
            }
            string line = string.Join(_separator, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), logLevel, tag, category, message);
            // The per-instance lock keeps appends from several threads from interleaving. The
            // folder is created on every write, so it comes back if it is deleted.
            lock(_lock) {
                string folder = Path.GetDirectoryName(_path);
                // A bare file name has no directory part; the file is then written relative to the
                // current directory.
                if(!string.IsNullOrEmpty(folder)) {
                    Directory.CreateDirectory(folder);
                }
                File.AppendAllText(_path, line + Environment.NewLine);
            }
        }
    }
}
