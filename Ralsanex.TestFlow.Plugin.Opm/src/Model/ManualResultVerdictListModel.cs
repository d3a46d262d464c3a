/*
 * Selectable list entry for a test verdict with an image name. Selection changes go through the
 * base ChangeProperty, and the overrides name Verdict and IsSelected to the base class.
 */
using Ralsanex.Opm.Core;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public sealed class ManualResultVerdictListModel : SelectableViewModel
    {
        public const string PROPERTY_VERDICT = "Verdict";

        /// <summary>
        /// Declared alongside the other constants, but neither override returns it.
        /// </summary>
        public const string PROPERTY_IMAGE_NAME = "ImageName";

        public const string PROPERTY_IS_SELECTED = "IsSelected";

        private bool isSelected;

        public TestVerdict Verdict { get; set; }

        public string ImageName { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            set => ChangeProperty(PROPERTY_IS_SELECTED, value, ref isSelected);
        }

        public override string PropertyName { get; } = PROPERTY_VERDICT;

        public override string PropertyIsChecked { get; } = PROPERTY_IS_SELECTED;
    }
}
