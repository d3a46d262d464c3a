/*
 * Names the report generation steps: None, then Template, then Report.
 */
namespace Ralsanex.TestFlowNGMobile.BusinessLogic.Models
{
    public enum ReportGenerationSteps
    {
        None,
        Template,
        Report
    }
}
