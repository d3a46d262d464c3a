/*
 * Supplies the current date and time through an injectable interface.
 */
using System;

namespace Ralsanex.TestFlow.Plugin.Opm.Extensions.Contracts
{
    public interface IDateTimeHelper
    {
        DateTime GetDateTimeNow();
    }
}
