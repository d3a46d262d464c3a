/*
 * Empty public class with no members; only its type can carry meaning.
 */
using Ralsanex.Opm.Core;


namespace Ralsanex.TestFlow.Plugin.Opm.Events
{
    public sealed class EvalutionFinished
    {
    }
}
