using Ralsanex.Olx.Core.Logs;
using System;

namespace Ralsanex.Olx.Core.Services
{
    /// <summary>
    /// Writes entries to the application log.
    /// </summary>
    public interface ILogService
    {
        void Write(LogBase newEntry);

        /// <summary>
        /// Separate overloads are needed so each log type keeps its own ToString output.
        /// </summary>
        void Write(LogEngineering newEntry); //Can't make generic method because of compilation ambiguity with custom ToString

        void Write(GCLogEngineering newEntry); //Can't make generic method because of compilation ambiguity with custom ToString

        void WriteInfo(string message);

        void Write(Exception ex);

        /// <summary>
        /// taskName records which background task raised the exception.
        /// </summary>
        void Write(Exception ex, string taskName);
    }
}
