/*
 * Plain property bag for a report file record; it has no JsonProperty attributes, so Newtonsoft
 * maps it by property name.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public class ReportFileId
    {
        public string AccountId { get; set; }

        public string Name { get; set; }

        public string ParentId { get; set; }

        public string ParentType { get; set; }

        public string FileId { get; set; }

        public string Status { get; set; }
    }
}
