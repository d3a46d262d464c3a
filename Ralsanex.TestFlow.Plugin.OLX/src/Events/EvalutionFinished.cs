/*
 * Data-free event type; sending an instance is the whole signal.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Events
{
    public sealed class EvalutionFinished
    {
        public EvalutionFinished()
        {
        }
    }
}
