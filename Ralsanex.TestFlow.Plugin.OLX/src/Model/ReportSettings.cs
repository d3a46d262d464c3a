namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
    /// <summary>
    /// Settings handed to the report viewer of the local PDF report.
    /// </summary>
    public class ReportSettings
    {
        public string Title { get; set; }
        public string ExtendedTitle { get; set; }
        public bool HideTitle { get; set; }
        public string Lang { get; set; }
        public string MetricUnit { get; set; }
        public string PowerUnit { get; set; }
        public string ReportMode { get; set; }
    }
}
