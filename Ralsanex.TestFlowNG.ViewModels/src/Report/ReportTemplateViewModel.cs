/*
 * Selectable list item for one report template. It holds the template object, a display name, a
 * selection flag and an editability flag, and it tells its base class which of its properties fill
 * the name, checked and enabled roles.
 */
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNG.ViewModels.Reports;

namespace Ralsanex.TestFlowNG.ViewModels.Report
{
    public class ReportTemplateViewModel : SelectableViewModel
    {
        public const string PROPERTY_TEMPLATE_NAME = "DisplayName";
        public const string PROPERTY_IS_SELECTED = "IsSelected";
        public const string PROPERTY_IS_EDITABLE = "IsEditable";

        string templateName;
        string displayName;
        bool isSelected;
        bool isEditable;

        public bool IsSelected
        {
            get { return isSelected; }
            set { this.ChangeProperty(PROPERTY_IS_SELECTED, value, ref isSelected); }
        }

        public bool IsEditable
        {
            get { return isEditable; }
            set { this.ChangeProperty(PROPERTY_IS_EDITABLE, value, ref isEditable); }
        }

        public string DisplayName
        {
            get { return displayName; }
            // Assigned directly, without ChangeProperty, so unlike the two flags a change here
            // raises no property notification.
            set { displayName = value; }
        }

        public override string PropertyName => PROPERTY_TEMPLATE_NAME;

        public override string PropertyIsChecked => PROPERTY_IS_SELECTED;

        public override string PropertyIsEnabled => PROPERTY_IS_EDITABLE;

        public ReportTemplate Template { get; set; }
    }
}
