using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Controls
{
    /// <summary>
    /// Behaves exactly like Entry; only the type differs, for the platform renderer.
    /// </summary>
    public class BorderlessEntry : Entry
    {
    }
}
