/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from its build-time-compiled
 * XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupSubElementsView : ContentView
    {
        public GroupSubElementsView()
        {
            // Builds the XAML-declared controls, which stay null until this call runs.
            InitializeComponent();
        }
    }
}
