/*
 * Selects the template for each test record. The threshold template is used only when the record's
 * mode is not Advisor and its UseAdvisor flag is false; otherwise the advisory template is used.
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
            var record = (ITestRecord)item;
            if (record.Mode != MeasurementType.Advisor && record.UseAdvisor == false)
            {
                return ThresholdModeTemplate;
            }

            return AdvisoryModeTemplate;
        }
    }
}
