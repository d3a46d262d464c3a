/*
 * Converts between DateTime values and unsigned Unix-epoch seconds.
 */
using System;

namespace Ralsanex.Olx.DeviceApi
{
    internal static class TimeHelper
    {
        /// <summary>
        /// Kind is Unspecified, so the first two conversions neither mark results as UTC or local
        /// nor apply any offset.
        /// </summary>
        private static readonly DateTime _epoch = new DateTime(1970, 1, 1);

        public static DateTime ToDateTimeFromUnixTime(uint unixTime)
        {
            return _epoch.AddSeconds(unixTime);
        }

        public static uint ToUnixTime(DateTime dateTime)
        {
            // Convert.ToUInt32 rounds fractional seconds to the nearest integer and throws
            // OverflowException for times before the epoch.
            return Convert.ToUInt32(dateTime.Subtract(_epoch).TotalSeconds);
        }

        public static DateTimeOffset ToDateTimeOffsetFromUnixTimeBytes(byte[] unixTimeBytes)
        {
            // Reads the first four bytes in the machine's byte order.
            uint unixTime = BitConverter.ToUInt32(unixTimeBytes, 0);

            // The epoch-based time is labelled Local without conversion, so the offset used is the
            // local zone's.
            return new DateTimeOffset(DateTime.SpecifyKind(_epoch.AddSeconds(unixTime), DateTimeKind.Local));
        }
    }
}
