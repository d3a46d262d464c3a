/*
 * Expansion state of a collapsible item, including a partially expanded state.
 */
namespace Ralsanex.Olx.Core.Models
{
    public enum ExpandCollapseState
    {
        Collapsed,
        Expanded,
        PartiallyExpanded
    }
}
