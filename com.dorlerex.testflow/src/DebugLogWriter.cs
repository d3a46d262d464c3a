/*
 * Log writer that is built with a minimum log level and takes each entry as a level, category, tag
 * and message through ILogWriter.Write.
 */
using Ralsanex.Mvvm;

namespace Ralsanex.TestFlowNGMobile.App
{
    public class DebugLogWriter : ILogWriter
    {
        private readonly LogLevel minimumLogLevel;

        public DebugLogWriter(LogLevel minimumLogLevel)
        {
            this.minimumLogLevel = minimumLogLevel;
        }

        public void Write(LogLevel logLevel, string category, string tag, string message)
        {
        }
    }
}
