/*
 * Holds a power meter's model name, serial number and last calibration date.
 */
using System;

namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// Represents a power meter unit.
    /// </summary>
    public sealed class Unit
    {
        /// <inheritdoc />
        public string ModelName { get; set; }

        /// <inheritdoc />
        public string SerialNumber { get; set; }

        private DateTime lastCalibrationDate;

        /// <inheritdoc />
        public DateTime LastCalibrationDate 
        {
            get
            {
                // A date with kind Unspecified is reported as UTC with the same clock time. The
                // stored field is left unchanged, and the relabeling is applied on each read.
                if (lastCalibrationDate.Kind == DateTimeKind.Unspecified)
                {
                    return DateTime.SpecifyKind(lastCalibrationDate, DateTimeKind.Utc);
                }
                else
                {
                    return lastCalibrationDate;
                }
            }
            set { lastCalibrationDate = value; }
        }
	}
}
