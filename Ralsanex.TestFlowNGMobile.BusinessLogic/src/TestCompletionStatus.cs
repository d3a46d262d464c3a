/*
 * Lists the six completion states a test can be in.
 */
namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    public enum TestCompletionStatus
    {
        Completed,
        Aborted,
        NotDone,
        InProgress,
        Queued,
        Skipped
    }
}
