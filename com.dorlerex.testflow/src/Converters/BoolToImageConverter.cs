/*
 * Configures the BoolConverter base with two caller-supplied image names, the true image first and
 * the false image second.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    public class BoolToImageConverter : BoolConverter<string>
    {
        public BoolToImageConverter(string trueImage, string falseImage) : base(trueImage, falseImage)
        { }
    }
}
