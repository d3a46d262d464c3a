/*
 * Plain string record pairing a report id and a file id with a link and an Exp value.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
    public class ReportFileLink
    {
        public string ReportId { get; set; }
        public string Link { get; set; }
        public string Exp { get; set; }
        public string FileId { get; set; }
    }
}
