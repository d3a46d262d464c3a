/*
 * Base for log entries that carry an exception and a task name; ToString picks one of four texts
 * depending on which of the two are present.
 */
using System;

namespace Ralsanex.Olx.Core.Logs
{
    public abstract class ErrorBase : LogBase
    {
        protected ErrorBase(Exception exception, string taskName)
        {
            this.Exception = exception;
            // Null becomes empty, so TaskName is never null and the ToString check only has to
            // test for empty.
            this.TaskName = string.IsNullOrEmpty(taskName) ? string.Empty : taskName;
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(TaskName))
                return Exception != null ? Exception.ToString() : "Error";

            // For the task Sync with an exception the text is "Exception in task Sync: " plus the
            // exception's ToString; without one it is "Error in task Sync".
            return Exception != null
                ? "Exception in task " + TaskName + ": " + Exception
                : "Error in task " + TaskName;
        }

        #region Properties

        /// <summary>
        /// Exception to display or log
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// Task name that log for.
        /// </summary>
        public string TaskName { get; }

        #endregion
    }
}
