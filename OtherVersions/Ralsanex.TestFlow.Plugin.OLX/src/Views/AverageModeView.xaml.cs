using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    /// <summary>
    /// Average mode view.
    /// </summary>
    /// <seealso cref="ContentView"/>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AverageModeView : ContentView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AverageModeView"/> class.
        /// </summary>
        public AverageModeView()
        {
            // The overview and element views take their visibility from linkInfoView's
            // ShowLinkView binding.
            InitializeComponent();
        }
    }
}
