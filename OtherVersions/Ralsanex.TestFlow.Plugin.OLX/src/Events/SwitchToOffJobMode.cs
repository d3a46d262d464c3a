/*
 * Event type with no fields; raising it is the whole message.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Events
{
    public sealed class SwitchToOffJobMode
    {
        public SwitchToOffJobMode()
        {
           
        }
    }
}
