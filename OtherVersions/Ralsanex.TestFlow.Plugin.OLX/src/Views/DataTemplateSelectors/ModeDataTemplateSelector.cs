/*
 * Chooses the list row template for each measurement from the description of its mode.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.DataTemplateSelectors
{
    public class ModeDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AdvisoryModeTemplate { get; set; }
        public DataTemplate ThresholdModeTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var mesurement = (MeasurementResult)item;
            // Exact, case-sensitive match on "Advisory", and any other description gets the
            // threshold template. A null or non-MeasurementResult item throws.
            return mesurement.Mode.GetDescription() == "Advisory"
                ? this.AdvisoryModeTemplate
                : this.ThresholdModeTemplate;
        }
    }
}
