/*
 * Empty public class with no members; only its type can carry meaning.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.Events
{
    public sealed class WebViewLoadFinished
    {
    }
}
