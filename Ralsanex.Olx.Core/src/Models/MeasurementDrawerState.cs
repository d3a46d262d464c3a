/*
 * Holds a visibility flag and an expand/collapse state for a measurement drawer. Each setter
 * passes the new value, its backing field and the property name to the inherited ChangeProperty,
 * so bound listeners can be told of the change.
 */
using Ralsanex.Olm;
using Ralsanex.Olx.Core.Models.TestFlow;

namespace Ralsanex.Olx.Core.Models
{
    public class MeasurementDrawerState : NotifierObject
    {
        /* 
         * Fields
         */
        private bool visible;
        private ExpandCollapseState expandCollapseState;

        /* 
         * Properties
         */
        public bool Visible
        {
            get => this.visible;
            // nameof keeps the reported name in step with the property if it is ever renamed.
            set => this.ChangeProperty(value, ref this.visible, nameof(this.Visible));
        }

        public ExpandCollapseState ExpandCollapseState
        {
            get => this.expandCollapseState;
            set => this.ChangeProperty(value, ref this.expandCollapseState, nameof(this.ExpandCollapseState));
        }
    }
}
