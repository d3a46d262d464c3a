/*
 * A log entry pairing free-text details with a timestamp, both of them settable. The shorter
 * constructors chain to the full one with empty details and DateTime.Now, which is local time, not
 * UTC.
 */
using System;

namespace Ralsanex.Olx.Core.Logs
{
    public class LogEngineering : LogBase
    {
        public LogEngineering()
            : this(string.Empty, DateTime.Now)
        {
        }
        public LogEngineering(string logDetails)
            : this(logDetails, DateTime.Now)
        {
        }
        public LogEngineering(string logDetails, DateTime dateTime)
            : base()
        {
            this.LogDetails = logDetails;
            this.LogDateTime = dateTime;
        }

        #region Properties

        public string LogDetails { get; set; }

        public DateTime LogDateTime { get; set; }

        #endregion
    }
}
