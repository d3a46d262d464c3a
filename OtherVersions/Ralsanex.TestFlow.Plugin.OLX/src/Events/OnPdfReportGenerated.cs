/*
 * Payload-free event; the type itself is the entire notification.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Events
{
    public sealed class OnPdfReportGenerated
    {
        public OnPdfReportGenerated()
        {
            
        }
    }
}
