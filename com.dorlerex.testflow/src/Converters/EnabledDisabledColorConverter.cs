/*
 * Gives the BoolConverter base black as the first colour and gray as the second.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    public class EnabledDisabledColorConverter : BoolConverter<Color>
    {
        public EnabledDisabledColorConverter() : base(Color.Black, Color.Gray)
        {

        }
    }
}
