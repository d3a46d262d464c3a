/*
 * Plain holder for a report file's account, name, parent, file ID and status, with no logic; every
 * property starts null.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Reports
{
    #pragma warning disable CS8618
    #nullable enable
    public class ReportFileId
    {
        public string? AccountId { get; set; }

        public string? Name { get; set; }

        public string? ParentId { get; set; }

        public string? ParentType { get; set; }

        public string? FileId { get; set; }

        public string? Status { get; set; }

      

    }
    #nullable restore
    #pragma warning restore CS8618
}
