/*
 * Empty public class; it carries no data beyond its own type.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.Events
{
    public sealed class OnPdfReportGenerated
    {
    }
}
