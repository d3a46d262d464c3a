/*
 * Code-behind for a content page whose whole layout comes from its XAML.
 */
namespace Ralsanex.TestFlowNGMobile.App.Views
{
    using global::Xamarin.Forms;
    
    
    public partial class TechSupportWebpage : global::Xamarin.Forms.ContentPage
    {
        
        public TechSupportWebpage()
        {
            this.InitializeComponent();
        }
    }
}
