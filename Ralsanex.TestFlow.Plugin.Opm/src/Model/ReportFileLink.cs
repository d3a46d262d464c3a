/*
 * Holds a report's file id and a link with its expiry, all as raw strings.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public class ReportFileLink
    {
        public string ReportId { get; set; }

        public string Link { get; set; }

        public string Exp { get; set; }

        public string FileId { get; set; }
    }
}
