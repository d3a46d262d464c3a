/*
 * Supplies the current date and time through an injectable abstraction.
 */
using System;

namespace Ralsanex.TestFlow.Plugin.OLX.Extensions
{
    public interface IDateTimeHelper
    {
        DateTime GetDateTimeNow();
    }
}
