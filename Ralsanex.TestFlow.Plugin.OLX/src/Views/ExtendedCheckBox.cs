/*
 * Plain Android CheckBox subclass, found by type when the popup page inspects its hosted native
 * toggle.
 */
using Android.Content;
using Android.Widget;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    public class ExtendedCheckBox : CheckBox
    {
        public ExtendedCheckBox(Context context) : base(context)
        {
        }
    }
}
