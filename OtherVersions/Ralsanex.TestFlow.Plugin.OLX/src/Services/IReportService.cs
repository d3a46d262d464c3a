/*
 * Generates a PDF report for a measurement, cancellable through a token, and exposes a report link
 * and a cancellation flag.
 */
using System.Threading;
using Ralsanex.Olx.Core.Models;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public interface IReportService
    {
        string ReportLink { get; set; }

        bool IsReportCancelled { get; set; }

        void GeneratePdfReport(MeasureCore currentMeasure, CancellationToken token);
    }
}
