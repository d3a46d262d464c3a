/*
 * Holds the shared step state for the report generation modal in CurrentReportGenerationView.
 * ResetModalView starts it at Template, and Cancel returns it to None.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;

namespace Ralsanex.TestFlowNG.ViewModels.Reports
{
    public class BaseReportGenerationViewModel : BaseCreationViewModel
    {
        /// <summary>
        /// The value matches the CurrentReportGenerationView property name and is handed to
        /// ChangeProperty by that property's setter.
        /// </summary>
        public const string PROPERTY_CURRENT_MODAL_PAGE = "CurrentReportGenerationView";
        ReportGenerationSteps currentReportGenerationView;

        public ReportGenerationSteps CurrentReportGenerationView
        {
            get { return currentReportGenerationView; }
            set { ChangeProperty(PROPERTY_CURRENT_MODAL_PAGE, value, ref currentReportGenerationView); }
        }

        public void ResetModalView()
        {
            CurrentReportGenerationView = ReportGenerationSteps.Template;
        }

        protected override void Next()
        {
        }

        protected override void Cancel()
        {
            CurrentReportGenerationView = ReportGenerationSteps.None;
        }
    }
}
