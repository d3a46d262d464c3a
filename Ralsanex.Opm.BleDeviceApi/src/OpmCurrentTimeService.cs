/*
 * Writes the phone's local date and time to the device's Current Time characteristic as a ten-byte
 * value, passing any failure to the base class's HandleException.
 */
using System;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.Opm.Core;

namespace Ralsanex.Opm.BleDeviceApi
{
    public sealed class OpmCurrentTimeService : OpmDeviceServiceBase, IOpmCurrentTimeService
    {
        public OpmCurrentTimeService(
            IMessageHub msgHub,
            IOpmSession session,
            ICommunicationAdapter adapter) :
            base(GattUuids.CurrentTimeService, msgHub, session, adapter)
        {
        }

        public async Task SyncCurrentDateTimeToPx1()
        {
            try
            {
                // DateTime.Now is local time, so the device receives the phone's local clock with
                // no time zone information.
                var now = DateTime.Now;
                // Milliseconds 0 to 999 divided by 256 with integer division give 0 to 3; for
                // example 750 ms yields 2.
                var hourFractionAsDuration =
                    Convert.ToInt32(now.ToString("fff")) / 256;
                var adjustReason = 0;

                var year = Convert.ToUInt16(now.Year);
                // The year is sent low byte first: a year of 0x0ABC goes out as 0xBC then 0x0A.
                var yearLowerByte = (byte)year;
                var yearUpperByte = (byte)(year >> 8);

                // Byte order: year low, year high, month, day, hour, minute, second, day of week,
                // the millisecond-derived value, adjust reason 0. DayOfWeek converts to its .NET
                // enum number, Sunday 0 through Saturday 6.
                byte[] command = new byte[]
                {
                    yearLowerByte,
                    yearUpperByte,
                    Convert.ToByte(now.Month),
                    Convert.ToByte(now.Day),
                    Convert.ToByte(now.Hour),
                    Convert.ToByte(now.Minute),
                    Convert.ToByte(now.Second),
                    Convert.ToByte(now.DayOfWeek),
                    Convert.ToByte(hourFractionAsDuration),
                    Convert.ToByte(adjustReason)
                };

                await Adapter.SetValueAsync(
                    Session,
                    GattUuids.CurrentTimeService,
                    GattUuids.CurrentTimeCharacteristic,
                    command);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }
    }
}
