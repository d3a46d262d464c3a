/*
 * Selectable list entry for a measurement type. Writes to IsSelected go through the base
 * ChangeProperty, and the two overrides give the base class the names of the value property and
 * the checked property.
 */
using Ralsanex.Opm.Core;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public sealed class ManualResultTypeListModel : SelectableViewModel
    {
        public const string PROPERTY_RESULT_TYPE = "ManualResultType";

        public const string PROPERTY_IS_SELECTED = "IsSelected";

        private bool isSelected;

        public MeasurementType ManualResultType { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            set => ChangeProperty(PROPERTY_IS_SELECTED, value, ref isSelected);
        }

        /// <summary>
        /// These are plain strings rather than nameof, so renaming either property means updating
        /// its constant too.
        /// </summary>
        public override string PropertyName { get; } = PROPERTY_RESULT_TYPE;

        public override string PropertyIsChecked { get; } = PROPERTY_IS_SELECTED;
    }
}
