/*
 * A plain Entry subtype that adds no members or behavior.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    public class EntryControl : Entry
    {
    }
}
