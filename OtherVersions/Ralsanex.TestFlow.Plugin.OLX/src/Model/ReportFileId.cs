/*
 * Plain string record describing a file: account, name, parent id and type, file id and status.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Model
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
