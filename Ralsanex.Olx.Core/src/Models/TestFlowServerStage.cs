/*
 * Test flow server stages; QA is 0 and so is the default.
 */
namespace Ralsanex.Olx.Core.Models
{
    public enum TestFlowServerStage
    {
        QA,
        DEV,
        PROD
    }
}
