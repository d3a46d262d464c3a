using Ralsanex.TestFlow.Plugin.Opm.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.ManualResult
{
    /// <summary>
    /// The named elements that InitializeComponent builds, and the row template of the readings
    /// list.
    /// </summary>
    public partial class ManualResultView : ContentView
    {
        private ManualResultView CurrentView;
        private TableSection SectionInformation;
        private TextCellExtended cellResultType;
        private ListView ReadingListView;
        private Label SectionResult;
        private Label addValue;

        /// <summary>
        /// Registers CurrentView by name, which the row cells look up, and gives the readings list
        /// its row template.
        /// </summary>
        private void InitializeNamesAndTemplate()
        {
            var nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);
            ((INameScope)nameScope).RegisterName("CurrentView", CurrentView);
            ReadingListView.ItemTemplate = new DataTemplate(new ResultCellTemplate { root = this }.LoadDataTemplate);
        }

        private sealed partial class ResultCellTemplate
        {
            internal ManualResultView root;
        }
    }
}
