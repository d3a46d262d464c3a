using Ralsanex.Opm.Core;

namespace Ralsanex.TestFlow.Plugin.Opm.Services.Contracts
{
    /// <summary>
    /// Builds reports locally. ReportLink holds where the last generated report is.
    /// </summary>
    public interface ILocalReportService
    {
        /// <summary>
        /// Gets the Report link.
        /// </summary>
        /// <value>
        /// The report link.
        /// </value>
        string ReportLink { get; set; }

        /// <summary>
        /// Generates the PDF report.
        /// </summary>
        /// <param name="currentMeasure">The current measure.</param>
        void GeneratePdfReport(MeasureCore currentMeasure);
    }
}
