/*
 * Gives the BoolConverter base bold as the first font attribute and no attributes as the second.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    public class DueDatePassedFontConverter : BoolConverter<FontAttributes>
    {
        public DueDatePassedFontConverter() : base(FontAttributes.Bold, FontAttributes.None)
        {
        }
    }
}
