/*
 * Empty internal class with no members; only its type can carry meaning.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.Events
{
    internal sealed class SwitchOutFromOffJobMode
    {
    }
}
