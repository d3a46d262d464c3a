/*
 * Delegate types for report notifications, one of which carries the list of received report
 * templates.
 */
using System.Collections.Generic;
using Ralsanex.TestFlowNG.ViewModels.Reports;

namespace Ralsanex.TestFlowNG.ViewModels.Services
{
    public delegate void ReportEventHandler();

    public delegate void ReportTemplateReceivedEventHandler(List<ReportTemplate> templateList);
}
