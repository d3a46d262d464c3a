using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Controls
{
    /// <summary>
    /// TableView of the manual result steps; only the type differs, for the platform renderer.
    /// </summary>
    public class ManualResultTableView : TableView
    {
    }
}
