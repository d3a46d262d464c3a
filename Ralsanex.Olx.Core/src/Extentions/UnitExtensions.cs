/*
 * Maps a Unit to localized display text from the Resources table, either its full unit name or the
 * label of the metric or imperial choice. Units not listed fall back to
 * Ralsanex.Kernos.Convert.ToString.
 */
using System;
using Ralsanex.Kernos;
using Ralsanex.Olx.Core.Properties;

namespace Ralsanex.Olx.Core.Extentions
{
    public static class UnitExtensions
    {
        /// <summary>
        ///     Converts the distance unit to a string.
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static string ToCompleteString(this Unit unit)
        {
            switch (unit)
            {
                case Unit.Meter:
                    return Resources.Meters;
                case Unit.Kilometer:
                    return Resources.Kilometers;
                case Unit.Foot:
                    return Resources.Feet;
                case Unit.Kilofoot:
                    return Resources.Kilofeet;
                default:
                    return Ralsanex.Kernos.Convert.ToString(unit);
            }
        }

        public static string ToChoiceString(this Unit unit)
        {
            switch (unit)
            {
                // Meter and Kilometer share the metric label and Foot and Kilofoot the imperial
                // one, so this label names the measuring system, not the scale.
                case Unit.Meter:
                    return Resources.DistanceUnitsMetricChoice;
                case Unit.Kilometer:
                    return Resources.DistanceUnitsMetricChoice;
                case Unit.Foot:
                    return Resources.DistanceUnitsImperialChoice;
                case Unit.Kilofoot:
                    return Resources.DistanceUnitsImperialChoice;
                // Any other Unit value goes through Ralsanex.Kernos.Convert instead of a resource
                // string.
                default:
                    return Ralsanex.Kernos.Convert.ToString(unit);
            }
        }
    }
}
