/*
 * Generates a PDF report for a measurement under a cancellation token, exposing the report link
 * and a cancelled flag.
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
