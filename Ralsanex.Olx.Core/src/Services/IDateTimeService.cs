/*
 * Sets the system date, time and time zone asynchronously and returns a bool result;
 * SystemDateTimeChanged is raised for listeners.
 */
using System;
using System.Threading.Tasks;

namespace Ralsanex.Olx.Core.Services
{
    public interface IDateTimeService
    {
        event EventHandler SystemDateTimeChanged;

        Task<bool> SetSystemDateTimeAsync(DateTimeOffset dateTimeOffset, TimeZoneInfo timeZoneInfo);

        byte[] GetTimeZoneHashCode();
    }
}
