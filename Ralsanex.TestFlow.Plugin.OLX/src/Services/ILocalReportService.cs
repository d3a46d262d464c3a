/*
 * Generates a PDF report for a measurement and exposes a report link.
 */
using Ralsanex.Olx.Core.Models;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public interface ILocalReportService
    {
        void GeneratePdfReport(MeasureCore currentMeasure);

        string ReportLink { get; set; }
    }
}
