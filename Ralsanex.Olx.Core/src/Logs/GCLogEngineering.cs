/*
 * A LogEngineering entry with no members of its own; omitted arguments default to empty details
 * and the local time from DateTime.Now.
 */
using System;

namespace Ralsanex.Olx.Core.Logs
{
    public class GCLogEngineering : LogEngineering
    {
        public GCLogEngineering()
            : this(string.Empty, DateTime.Now)
        {
        }
        public GCLogEngineering(string logDetails)
            : this(logDetails, DateTime.Now)
        {
        }
        public GCLogEngineering(string logDetails, DateTime dateTime)
            : base(logDetails, dateTime)
        {
        }
    }
}
