/*
 * Declares an AbsoluteLayout subclass whose only member is an empty constructor.
 */
using Xamarin.Forms;

namespace FipMobile.Ui
{
    internal class CustomStackLayout : AbsoluteLayout
    {
        public CustomStackLayout()
        { }
    }
}
