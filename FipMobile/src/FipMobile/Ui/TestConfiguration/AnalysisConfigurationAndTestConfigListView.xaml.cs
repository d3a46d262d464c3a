/*
 * Code-behind for a Xamarin.Forms content view whose layout is defined in its compiled XAML
 * markup.
 */
namespace FipMobile.Ui.TestConfiguration {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class AnalysisConfigurationAndTestConfigListView : Xamarin.Forms.ContentView {
        
        public AnalysisConfigurationAndTestConfigListView() {
            // Builds the XAML-defined child controls; without this call the view shows nothing.
            this.InitializeComponent();
        }
    }
}
