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
                case Unit.Meters:
                    return Resources.Meters;
                case Unit.Kilometers:
                    return Resources.Kilometers;
                case Unit.Feet:
                    return Resources.Feet;
                case Unit.Kilofeet:
                    return Resources.Kilofeet;
                default:
                    return Ralsanex.Kernos.Convert.ToString(unit);
            }
        }

        public static string ToChoiceString(this Unit unit)
        {
            switch (unit)
            {
                case Unit.Meters:
                    return Resources.DistanceUnitsMetricChoice;
                case Unit.Kilometers:
                    return Resources.DistanceUnitsMetricChoice;
                case Unit.Feet:
                    return Resources.DistanceUnitsImperialChoice;
                case Unit.Kilofeet:
                    return Resources.DistanceUnitsImperialChoice;
                default:
                    return Ralsanex.Kernos.Convert.ToString(unit);
            }
        }
    }
}
