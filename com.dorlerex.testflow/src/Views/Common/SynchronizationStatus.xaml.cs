/*
 * Code-behind for a reusable Xamarin.Forms view whose layout comes from XAML compiled at build
 * time.
 */
using Ralsanex.TestFlowNGMobile.App.Converters;
using Ralsanex.TestFlowNGMobile.App.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Ralsanex.TestFlowNGMobile.App.Views.Common {
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class SynchronizationStatus : ContentView {
        public SynchronizationStatus() {
            // Builds the elements declared in the XAML, so it must run before anything touches
            // them.
            this.InitializeComponent();
        }
    }
}
