/*
 * Forwards log entries, exceptions and messages to one shared ILogService set by SetOutput. Until
 * it is set, or after it is set to null, every call is dropped without error.
 */
using System;
using Ralsanex.Olx.Core.Services;

namespace Ralsanex.Olx.Core.Logs
{
    /// <summary>
    /// Static interface for logging events (errors, messages, warnings, etc).
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Public and static, so one sink serves the whole process and can also be replaced
        /// directly, bypassing SetOutput.
        /// </summary>
        public static ILogService output;

        #region Methods

        public static void SetOutput(ILogService output)
        {
            Logger.output = output;
        }

        public static void Write(LogBase newEntry)
        {
            output?.Write(newEntry);
        }

        public static void Write(LogEngineering newEntry)
        {
            output?.Write(newEntry);
        }

        /// <summary>
        /// Wraps the text in an Information entry before forwarding it.
        /// </summary>
        public static void WriteInfo(string message)
        {
            output?.Write(new Information(message));
        }

        public static void Write(Exception ex)
        {
            output?.Write(ex);
        }

        public static void Write(Exception ex, string taskName)
        {
            output?.Write(ex, taskName);
        }
        #endregion
    }
}
