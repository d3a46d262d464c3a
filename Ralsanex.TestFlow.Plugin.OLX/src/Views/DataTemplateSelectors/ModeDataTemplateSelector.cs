/*
 * Chooses the row template for a test record: the threshold template only when the record is
 * neither in Advisor mode nor set to use the advisor, and the advisory template in every other
 * case.
 */
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.DataTemplateSelectors
{
    public class ModeDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AdvisoryModeTemplate { get; set; }
        public DataTemplate ThresholdModeTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            #region ModeDataTemplateSelector

            var testRecord = (ITestRecord)item;

            if ((testRecord.Mode != MeasurementType.Advisor) && (testRecord.UseAdvisor == false))
            {
                return ThresholdModeTemplate;
            }

            return AdvisoryModeTemplate;

            #endregion
        }
    }
}
