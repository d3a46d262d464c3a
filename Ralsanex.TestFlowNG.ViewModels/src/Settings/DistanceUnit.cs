/*
 * A selectable list item that pairs one DistanceUnitType with a checked state. It tells the
 * SelectableViewModel base which of its properties fill the name, checked and enabled roles. The
 * owning DistanceUnitViewModel listens on PropertyChanged for the IsSelected name to keep the
 * list's selection consistent.
 */
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Services;

namespace Ralsanex.TestFlowNG.ViewModels.Settings
{
    public class DistanceUnit : SelectableViewModel
    {
        public static readonly string PropertyDistanceUnitType = "DistanceUnitType";
        public static readonly string PropertyIsSelected = "IsSelected";
        public static readonly string PropertyIsEditable = "IsEditable";

        private bool isSelected;

        public DistanceUnitType DistanceUnitType { get; set; }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                // Routed through ChangeProperty under the "IsSelected" name, which is the exact
                // string DistanceUnitViewModel compares against.
                ChangeProperty(PropertyIsSelected, value, ref isSelected);
            }
        }

        public bool IsEditable
        {
            // Fixed at true, so DistanceUnitViewModel never skips an item when setting or clearing
            // selection.
            get { return true; }
        }

        public override string PropertyName
        {
            get { return PropertyDistanceUnitType; }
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
