#region References
using System;
using System.Collections.Concurrent;
using System.Text;
#endregion
namespace Ralsanex.Mvvm {
    /// <summary>
    /// Application log: entries go to the writer given to Initialize (none before), under the
    /// application tag and the category of the sender's type.
    /// </summary>
    public static class Log {
        static readonly ConcurrentDictionary<Type, string> Categories = new ConcurrentDictionary<Type, string>();
        static ILogWriter _writer;
        static string _tag;

        public static void Initialize(ILogWriter writer, string tag) {
            _writer = writer;
            _tag = tag;
        }

        /// <summary>
        /// Entries sent by objects of the type are logged under the category instead of the type
        /// name.
        /// </summary>
        public static void BindCategory(Type type, string category) {
            Categories[type] = category;
        }

        public static void LogDebug(object sender, string message, params object[] args) {
            Write(LogLevel.Debug, sender, message, args);
        }

        public static void LogDebug(object sender, Exception exception) {
            Write(LogLevel.Debug, sender, LogFormat(exception));
        }

        public static void LogInfo(object sender, string message) {
            Write(LogLevel.Info, sender, message);
        }

        public static void LogError(object sender, Exception exception) {
            Write(LogLevel.Error, sender, LogFormat(exception));
        }

        public static void LogError(object sender, string message, params object[] args) {
            Write(LogLevel.Error, sender, message, args);
        }

        public static void LogException(object sender, Exception exception) {
            Write(LogLevel.Error, sender, LogFormat(exception));
        }

        public static void LogFatal(object sender, Exception exception) {
            Write(LogLevel.Fatal, sender, LogFormat(exception));
        }

        public static void Fatal(string tag, string message) {
            _writer?.Write(LogLevel.Fatal, tag, _tag, message);
        }

        public static void Debug(string tag, string message) {
            _writer?.Write(LogLevel.Debug, tag, _tag, message);
        }

        /// <summary>
        /// The exception's type, message and stack, then the same for each inner exception.
        /// </summary>
        public static string LogFormat(Exception exception) {
            var text = new StringBuilder();
            for(Exception current = exception; current != null; current = current.InnerException) {
                if(text.Length > 0) {
                    text.Append(" ---> ");
                }
                text.Append(current.GetType().FullName).Append(": ").Append(current.Message);
                if(current.StackTrace != null) {
                    text.Append(Environment.NewLine).Append(current.StackTrace);
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// The message and the extra parts are joined by spaces.
        /// </summary>
        static void Write(LogLevel level, object sender, string message, params object[] args) {
            ILogWriter writer = _writer;
            if(writer == null) {
                return;
            }
            if(args != null && args.Length > 0) {
                message = message + " " + string.Join(" ", args);
            }
            writer.Write(level, GetCategory(sender), _tag, message);
        }

        static string GetCategory(object sender) {
            if(sender == null) {
                return string.Empty;
            }
            Type type = sender.GetType();
            return Categories.TryGetValue(type, out string category) ? category : type.Name;
        }
    }
}
