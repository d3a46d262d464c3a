using System;

namespace Ralsanex.Opm.Core.Host
{
    /// <summary>
    /// Host hooks that format dates for display on the device.
    /// </summary>
    public interface IApplication
    {
        /// <summary>
        /// convert local date format to device specific date format
        /// </summary>
        /// <param name="inputDateTime">input date</param>
        /// <returns>formatted date</returns>
        string ConvertToDeviceShortDateFormat(DateTime inputDateTime);

        /// <summary>
        /// convert local time to device specific time format
        /// </summary>
        /// <param name="inputDateTime">input time</param>
        /// <returns>formatted time</returns>
        string ConvertToDeviceTimeFormat(DateTime inputDateTime);
    }
}
