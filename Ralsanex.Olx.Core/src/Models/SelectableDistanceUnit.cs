/*
 * Extends DistanceUnit with a Selected flag and builds the entries for choosing a distance unit.
 * Its entries are formatted with ToChoiceString instead of the base ToCompleteString.
 */
using Ralsanex.Kernos;
using Ralsanex.Olx.Core.Extentions;

namespace Ralsanex.Olx.Core.Models
{
    public class SelectableDistanceUnit : DistanceUnit
    {
        public bool Selected;

        /// <summary>
        /// new hides the base CreateFrom, so a call made through DistanceUnit still uses
        /// ToCompleteString.
        /// </summary>
        public static new SelectableDistanceUnit CreateFrom(Unit kernosUnit)
        {
            return new SelectableDistanceUnit { FormattedValue = kernosUnit.ToChoiceString(), Value = kernosUnit };
        }

        public static SelectableDistanceUnit CreateFrom(Unit kernosUnit, bool selected)
        {
            return new SelectableDistanceUnit { FormattedValue = kernosUnit.ToChoiceString(), Value = kernosUnit, Selected = selected };
        }

        public static SelectableDistanceUnit[] BuildSelection(Unit selectedUnit)
        {
            // Kilometer selects the Meter entry and Kilofoot selects the Foot entry; for example,
            // Kilofoot gives Meter unselected and Foot selected, and any other unit leaves both
            // unselected.
            return new SelectableDistanceUnit[]
            {
                CreateFrom(Unit.Meter, selectedUnit == Unit.Meter || selectedUnit == Unit.Kilometer),
                CreateFrom(Unit.Foot, selectedUnit == Unit.Foot || selectedUnit == Unit.Kilofoot)
            };
        }
    }
}
