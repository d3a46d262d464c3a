/*
 * Names job and test creation steps, from None and Unknown through PredefinedSelection.
 */
namespace Ralsanex.TestFlowNGMobile.BusinessLogic.Models
{
    public enum JobTestCreationSteps
    {
        None,
        Unknown,
        CreateJob,
        TestLink,
        AddIdentifier,
        EditIdentifier,
        TestIdentifier,
        TemplateSelection,
        PredefinedSelection
    }
}
