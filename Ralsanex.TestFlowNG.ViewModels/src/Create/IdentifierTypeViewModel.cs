/*
 * A selectable item holding an identifier type name; the three overrides tell the base
 * SelectableViewModel which properties carry the item's text, checked state and enabled state.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Create
{
    public class IdentifierTypeViewModel : SelectableViewModel
    {
        public static readonly string PropertyIdentifierName = "IdentifierName";
        public static readonly string PropertyIsSelected = "IsSelected";
        public static readonly string PropertyIsEditable = "IsEditable";

        private string identifierName;
        private bool isSelected;

        public string IdentifierName
        {
            get
            {
                return this.identifierName;
            }

            set
            {
                // Names are trimmed on entry, so "  abc " is stored as "abc"; this matters because
                // the predefined list matches items by exact name.
                this.identifierName = value.Trim();
            }
        }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                ChangeProperty(PropertyIsSelected, value, ref this.isSelected);
            }
        }

        public bool IsEditable
        {
            get
            {
                // Every item reports itself as editable, so the IsEditable checks in
                // PredefinedTestIdentifierList always pass.
                return true;
            }
        }

        public override string PropertyName
        {
            get
            {
                return IdentifierTypeViewModel.PropertyIdentifierName;
            }
        }

        public override string PropertyIsChecked
        {
            get
            {
                return IdentifierTypeViewModel.PropertyIsSelected;
            }
        }

        public override string PropertyIsEnabled
        {
            get
            {
                return IdentifierTypeViewModel.PropertyIsEditable;
            }
        }
    }
}
