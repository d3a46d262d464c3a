/*
 * String-only holder; without attributes, serializers use its property names.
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
