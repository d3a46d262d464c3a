/*
 * Empty internal class; it carries no data beyond its own type.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.Events
{
    internal sealed class SwitchToOffJobMode
    {
    }
}
