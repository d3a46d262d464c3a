using System;
using System.Runtime.Serialization;

namespace Ralsanex.Kernos
{
    /// <summary>
    /// The units in which measured values are given and shown.
    /// </summary>
    public enum Unit
    {
        None = 0,
        Meter,
        Kilometer,
        Foot,
        Kilofoot,
        Mile,
        dB,
        DecibelMeter,
        MilliWatt,
        Watt,
        Nanometer,
        WAVELENGTH,
        FREQUENCY,
        ProprietaryLogarithmic,
        /// <summary>The power unit setting stores this short name ("dBm").</summary>
        dBm = DecibelMeter
    }

    /// <summary>
    /// Conversions between units and texts.
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// The short symbol of a unit ("m", "km", "dB"...).
        /// </summary>
        public static string ToString(Unit unit)
        {
            switch (unit)
            {
                case Unit.Meter: return "m";
                case Unit.Kilometer: return "km";
                case Unit.Foot: return "ft";
                case Unit.Kilofoot: return "kft";
                case Unit.Mile: return "mi";
                case Unit.dB: return "dB";
                case Unit.DecibelMeter: return "dBm";
                case Unit.MilliWatt: return "mW";
                case Unit.Watt: return "W";
                case Unit.Nanometer: return "nm";
                case Unit.FREQUENCY: return "Hz";
                case Unit.WAVELENGTH: return "nm";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Meters per one of the given distance unit (1 for units that are not distances).
        /// </summary>
        public static double MetersPer(Unit unit)
        {
            switch (unit)
            {
                case Unit.Kilometer: return 1000.0;
                case Unit.Foot: return 0.3048;
                case Unit.Kilofoot: return 304.8;
                case Unit.Mile: return 1609.344;
                default: return 1.0;
            }
        }
    }

    /// <summary>
    /// Marks the unit in which a property's value is given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public class UnitAttribute : Attribute
    {
        public UnitAttribute(Unit unit)
        {
            Unit = unit;
        }

        public Unit Unit { get; }
    }

    /// <summary>
    /// Result of checking a value against its thresholds. Flags: every failing state carries Fail.
    /// </summary>
    [Flags]
    public enum MeasureState
    {
        /// <summary>No threshold applies: the value is not checked.</summary>
        None = 0,
        Pass = 1,
        Fail = 2,
        Marginal = 4,
        Unverified = 8,
        Lower = 16,
        Greater = 32,
        PassWithMarginal = Pass | Marginal,
        PassWithUnverified = Pass | Unverified,
        /// <summary>The value is below the minimum.</summary>
        UncheckedFailLt = Fail | Lower,
        /// <summary>The value is above the maximum.</summary>
        UncheckedFailGt = Fail | Greater
    }

    /// <summary>
    /// Thrown when stored data cannot be read.
    /// </summary>
    public class InvalidDataFormatException : Exception
    {
        public InvalidDataFormatException() : base("Invalid data format.")
        {
        }

        public InvalidDataFormatException(string message, Exception innerException)
            : base(message ?? "Invalid data format.", innerException)
        {
        }
    }

    /// <summary>
    /// Named values an object writes itself into and reads itself back from.
    /// </summary>
    public interface ISerializationInfo
    {
        void AddValue(string name, object value);
        int GetInt32(string name);
        string GetString(string name);
        object GetValue(string name, Type type);
    }

    /// <summary>
    /// An object that writes itself into an ISerializationInfo.
    /// </summary>
    public interface ISerializableInfo
    {
        void GetObjectData(ISerializationInfo info, StreamingContext context);
    }
}
