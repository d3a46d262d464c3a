/*
 * Declares one report builder per output format, each taking the measure, its file path and
 * whether it was saved, and returning the document as bytes; the measure itself is seen only
 * through its verdict.
 */
using Ralsanex.Fip.Models.Measures;

namespace Ralsanex.Fip.Models.Services
{
    public interface IReportService
    {
        byte[] CreateDocument(IAlnerixMeasure measure, string filePath, bool isAlnerixSaved);
        byte[] CreateHtmlDocument(IAlnerixMeasure measure, string filePath, bool isAlnerixSaved);
        byte[] CreateMhtDocument(IAlnerixMeasure measure, string filePath, bool isAlnerixSaved);
        byte[] CreatePdfDocument(IAlnerixMeasure measure, string filePath, bool isAlnerixSaved);
        byte[] CreateXmlDocument(IAlnerixMeasure measure, string filePath, bool isAlnerixSaved);
    }
}
