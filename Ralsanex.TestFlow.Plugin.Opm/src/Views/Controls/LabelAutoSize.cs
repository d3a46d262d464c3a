using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Controls
{
    /// <summary>
    /// Adds no members to Label; the platform renderer sizes its text.
    /// </summary>
    public class LabelAutoSize : Label
    {
    }
}
