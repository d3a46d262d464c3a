/*
 * Internal class whose only content is a settable PropertyName string.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.Events
{
    internal sealed class OnCurrentSettingUpdates
    {
        internal string PropertyName { get; set; }
    }
}
