using System.Threading;
using Ralsanex.Opm.Core;

namespace Ralsanex.TestFlow.Plugin.Opm.Services.Contracts
{
    /// <summary>
    /// Generates reports that can be cancelled. IsReportCancelled is settable, so it can be read
    /// after the token fires.
    /// </summary>
    public interface IReportService
    {
        /// <summary>
        /// Gets the Report link.
        /// </summary>
        /// <value>
        /// The report link.
        /// </value>
        string ReportLink { get; set; }

        bool IsReportCancelled { get; set; }

        /// <summary>
        /// Generates the PDF report.
        /// </summary>
        /// <param name="currentMeasure">The current measure.</param>
        /// <param name="token">The cancellation token.</param>
        void GeneratePdfReport(MeasureCore currentMeasure, CancellationToken token);
    }
}
