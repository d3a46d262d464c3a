/*
 * Empty internal class with no members; its type alone distinguishes it.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.Events
{
    internal sealed class OnGetVersionInfoSuccess
    {
        
    }
}
