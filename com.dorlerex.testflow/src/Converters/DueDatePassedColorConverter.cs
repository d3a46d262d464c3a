/*
 * Gives the BoolConverter base red as its first colour and dark gray as its second.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    public class DueDatePassedColorConverter : BoolConverter<Color>
    {
        public DueDatePassedColorConverter() : base(Color.Red, Color.DarkGray)
        {
        }
    }
}
