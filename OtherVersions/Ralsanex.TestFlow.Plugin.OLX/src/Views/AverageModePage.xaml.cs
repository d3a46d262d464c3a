using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Ralsanex.TestFlow.Plugin.OLX.Views.Controls;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    /// <summary>
    /// Page view for average mode selection.
    /// </summary>
    /// <seealso cref="CommonToolbarPage"/>
    /// <seealso cref="IGoBackPage"/>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AverageModePage : CommonToolbarPage, IGoBackPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AverageModePage"/> class.
        /// </summary>
        public AverageModePage()
        {
            InitializeComponent();

            Title = Resources.Resources.OLXMeasurement;

            NavigationPage.SetBackButtonTitle(this, Resources.Resources.GENERAL_BACK);
        }

        /// <summary>
        /// Determines whether handle go back.
        /// </summary>
        public void GoBack()
        {
            // The view is found by its x:Name in AverageModeView.xaml, so renaming it there breaks
            // this lookup.
            ContentView popupLinkInfoView = averageModeView.FindByName<ContentView>("linkInfoView");
            // Back is forwarded to LinkInfoViewModel only once the link info view has a binding
            // context.
            if (popupLinkInfoView.BindingContext != null)
            {
                (popupLinkInfoView.BindingContext as LinkInfoViewModel).GoBack();
            }
        }
    }
}
