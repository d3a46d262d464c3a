/*
 * Gives the BoolConverter base green as the first colour and red as the second.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    public class OnlineColorConverter : BoolConverter<Color>
    {
        public OnlineColorConverter() : base(Color.Green, Color.Red)
        {
        }
    }
}
