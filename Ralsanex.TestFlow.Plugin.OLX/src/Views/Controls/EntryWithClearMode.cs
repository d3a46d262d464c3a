/*
 * Declares a Xamarin.Forms Entry subclass whose only member is an empty constructor.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
    class EntryWithClearMode : Entry
    {
        public EntryWithClearMode()
        {
        }
    }
}
