/*
 * Plain holder that pairs a report ID and a file ID with a link and its Exp string; it has no
 * logic.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Reports
{
    #pragma warning disable CS8618
    #nullable enable
    public class ReportFileLink
    {
        public string? ReportId { get; set; }

        public string? Link { get; set; }

        public string? Exp { get; set; }

        public string? FileId { get; set; }
    }
    #nullable restore
    #pragma warning restore CS8618
}
