/*
 * Pairs a Kernos Unit with its display text; CreateFrom fills both fields, taking the text from
 * the unit's ToCompleteString result.
 */
using System;
using Ralsanex.Kernos;
using Kernos = Ralsanex.Kernos;
using Ralsanex.Olx.Core.Extentions;

namespace Ralsanex.Olx.Core.Models
{
    public class DistanceUnit
    {
        public String FormattedValue;

        public Unit Value;

        public static DistanceUnit CreateFrom (Unit kernosUnit)
        {
            return new DistanceUnit { FormattedValue = kernosUnit.ToCompleteString (), Value = kernosUnit };
        }
    }

}
