/*
 * Represents one row of a predefined-value list: display text, a selected flag and an editable
 * flag. Each setter goes through ChangeProperty with its name constant. The three overrides give
 * SelectableViewModel the names of the properties that act as its name, checked and enabled state.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Create;

namespace Ralsanex.TestFlowNG.ViewModels
{
    public class PredefinedViewModel : SelectableViewModel
	{
		public const string PropertyDisplayName = "DisplayName";
		public const string PropertyIsSelected = "IsSelected";
        public const string PropertyIsEditable = "IsEditable";
        private string displayName;
		private bool isSelected;
        private bool isEditable;

        public bool IsEditable
        {
            get { return isEditable; }
            set
            {
                ChangeProperty(PropertyIsEditable, value, ref isEditable);
            }
        }

        public bool IsSelected
        {
            get { return this.isSelected; }
            set { ChangeProperty(PropertyIsSelected, value, ref this.isSelected); }
        }

        public string DisplayName
        {
            get { return this.displayName; }
            set { ChangeProperty(PropertyDisplayName, value, ref this.displayName); }
        }

        /// <summary>
        /// A read-only alias of DisplayName backed by the same field, so it changes whenever
        /// DisplayName does.
        /// </summary>
        public string Name
        {
            get { return this.displayName; }
        }

        /// <summary>
        /// These overrides return the name constants, so renaming a property means updating its
        /// constant as well.
        /// </summary>
        public override string PropertyName
        {
            get { return PropertyDisplayName; }
        }

        public override string PropertyIsChecked
        {
            get { return PropertyIsSelected; }
        }

        public override string PropertyIsEnabled
        {
            get { return PropertyIsEditable; }
        }
    }
}
