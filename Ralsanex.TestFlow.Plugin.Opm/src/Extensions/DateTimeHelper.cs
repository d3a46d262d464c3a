/*
 * Wraps DateTime.Now behind IDateTimeHelper, so DayGroups can be given a different clock.
 */
using System;
using Ralsanex.TestFlow.Plugin.Opm.Extensions.Contracts;
namespace Ralsanex.TestFlow.Plugin.Opm.Extensions
{
    internal sealed class DateTimeHelper:IDateTimeHelper
    {
        public DateTime GetDateTimeNow()
        {
            return DateTime.Now;
        }
    }
}
