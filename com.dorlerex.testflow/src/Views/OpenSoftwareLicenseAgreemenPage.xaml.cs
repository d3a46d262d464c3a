namespace Ralsanex.TestFlowNGMobile.App.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    /// <summary>
    /// Page showing the software license agreement in a web view
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpenSoftwareLicenseAgreemenPage : ContentPage
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public OpenSoftwareLicenseAgreemenPage()
        {
            // Builds the view from the XAML, whose web view and Done button bind to the binding
            // context; set that context afterwards or bindings resolve against null.
            InitializeComponent();
        }
    }
}
