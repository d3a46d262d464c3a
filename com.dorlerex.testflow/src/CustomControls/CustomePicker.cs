/*
 * A Picker subclass whose empty constructor adds nothing beyond the base picker.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    public class CustomePicker : Picker
    {
        public CustomePicker()
        {
        }
    }
}
