using System;

namespace Ralsanex.Olx.Core.Logs
{
    /// <summary>
    /// Error log specified in task.
    /// </summary>
    public sealed class Error : ErrorBase
    {
        public Error(Exception exception)
            : base(exception, null)
        {
        }

        /// <summary>
        /// No task name, so ToString leaves out the task part.
        /// </summary>
        public Error(Exception exception, bool hidden)
            : base(exception, null)
        {
            // Hidden is false in the constructors that do not take it, and it cannot change after
            // construction.
            this.Hidden = hidden;
        }

        public Error(Exception exception, string taskName)
            : base(exception, taskName)
        {
        }

        public Error(Exception exception, string taskName, bool hidden)
            : base(exception, taskName)
        {
            this.Hidden = hidden;
        }

        #region Properties

        /// <summary>
        /// Error to display.
        /// The Log Viewer really only searches error messages shown in the user interface.
        /// Some exceptions that really should not be visible anywhere to the user.
        /// </summary>
        public bool Hidden { get; private set; }

        #endregion
    }
}
