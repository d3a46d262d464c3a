/*
 * Gives the BoolConverter base dark blue as the first colour and red as the second.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    public class UploadStatusColorConverter : BoolConverter<Color>
    {
        public UploadStatusColorConverter() : base(Color.DarkBlue, Color.Red)
        {
        }
    }
}
