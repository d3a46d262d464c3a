/*
 * A content view whose layout comes entirely from its compiled XAML; the constructor only loads
 * that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AverageModeView : ContentView
    {
        public AverageModeView()
        {
            InitializeComponent();
        }
    }
}
