/*
 * Describes one selectable distance unit with its display title, a selection flag and the unit
 * value.
 */
using Ralsanex.Kernos;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
    public class DistanceUnitModel
    {
        public string DistanceUnitTitleText { get; set; }
        public bool Selected { get; set; }
        public Unit Value { get; set; }
    }
}
