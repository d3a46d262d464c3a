/*
 * Gives BoolConverter the app resource DORLEREXSelectedColor first and transparent second. That
 * resource must exist as a Color before this converter is constructed.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    public class SelectedItemColorConverter : BoolConverter<Color>
    {
        public SelectedItemColorConverter() : base((Color)Application.Current.Resources["DORLEREXSelectedColor"], Color.Transparent)
        {
        }
    }
}
