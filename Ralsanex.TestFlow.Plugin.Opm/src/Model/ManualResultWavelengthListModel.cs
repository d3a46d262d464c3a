/*
 * Selectable list entry for a wavelength that keeps a raw value and a display name. Selection
 * changes go through the base ChangeProperty.
 */
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public sealed class ManualResultWavelengthListModel : SelectableViewModel
    {
        public const string PROPERTY_WAVELENGTH_VALUE = "WavelengthValue";

        public const string PROPERTY_WAVELENGTH_DISPLAY_NAME = "WavelengthDisplayName";

        public const string PROPERTY_IS_SELECTED = "IsSelected";

        private bool isSelected;

        public string WavelengthValue { get; set; }

        public string WavelengthDisplayName { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            set => ChangeProperty(PROPERTY_IS_SELECTED, value, ref isSelected);
        }

        /// <summary>
        /// Gives the base class the display text, not WavelengthValue, as the value property, so a
        /// lookup by this name reads the display name.
        /// </summary>
        public override string PropertyName { get; } = PROPERTY_WAVELENGTH_DISPLAY_NAME;

        public override string PropertyIsChecked { get; } = PROPERTY_IS_SELECTED;
    }
}
