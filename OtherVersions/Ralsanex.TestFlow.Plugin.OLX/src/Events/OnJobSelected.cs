/*
 * Empty marker event; the type alone identifies what happened.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Events
{
    public sealed class OnJobSelected
    {
        public OnJobSelected()
        {

        }
    }
}
