/*
 * Returns the current local time through IDateTimeHelper, the clock that DayGroups reads once when
 * it is constructed.
 */
using System;

namespace Ralsanex.TestFlow.Plugin.OLX.Extensions
{
    public class DateTimeHelper : IDateTimeHelper
    {
        public DateTime GetDateTimeNow()
        {
            return DateTime.Now;
        }
    }
}
