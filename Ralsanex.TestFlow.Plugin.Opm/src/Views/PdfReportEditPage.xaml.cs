/*
 * Code-behind for a page bound to a PDF report edit view model, which shows a platform-specific
 * toolbar and filters characters typed into a name entry. On each text change, local report mode
 * removes the last character if the text contains a quote, double quote or backslash. In other
 * cases the shared validation check removes the last character and asks the view model to show a
 * message.
 */
using System;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.Opm.Common;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Ralsanex.TestFlowMobile.SDK;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public sealed partial class PdfReportEditPage : ContentPage
    {
        private const string LOCAL_REPORT_VALUE = "Local";
        private readonly ApplicationStates appState;

        public PdfReportEditPage(PdfReportEditViewModel viewModel)
        {
            InitializeComponent ();
            BindingContext = viewModel;
            // Android shows the Android toolbar layout, and every other platform shows the iOS
            // one.
            if (Device.RuntimePlatform == Device.Android)
            {
                toolbarLayoutForAndroid.IsVisible = true;
                toolbarLayoutForiOS.IsVisible = false;
            }
            else
            {
                toolbarLayoutForAndroid.IsVisible = false;
                toolbarLayoutForiOS.IsVisible = true;
            }
            
            // IsLocalReportEnabled reads this on every text change.
            appState = Factory.IocInstance.Get<ApplicationStates>();
        }
        
        private void EntryName_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Any exception, such as a sender that is not an Entry, is swallowed, so the handler
            // then leaves the text unchanged.
            try
            {
                var viewSender = (Xamarin.Forms.Entry) sender;
                if (string.IsNullOrEmpty(viewSender.Text))
                {
                    return;
                }
                if (IsLocalReportEnabled)
                {
                    var temText = viewSender.Text;
                    if (temText.Contains("\'") ||temText.Contains("\"") || temText.Contains("\\"))
                    {
                        // The check covers the whole text, but only the last character is removed;
                        // for example, "ab\"" becomes "ab". Assigning Text raises this handler
                        // again on the shorter text.
                        viewSender.Text = temText.Substring(0, viewSender.Text.Length - 1);
                    }
                    return;
                }
                var viewModel = (PdfReportEditViewModel) BindingContext;
                if (viewModel ==null)
                {
                    return;
                }

                if (ValidationCharacter.IsInValidString(viewSender.Text))
                {
                    var tempText = viewSender.Text;
                    //e.NewTextValue contains last character => to remove it
                    viewSender.Text = tempText.Substring(0, viewSender.Text.Length - 1);
                    //show alert info
                    viewModel.ShowCharInvalidMessage();

                }
            }
            catch (Exception)
            {
            }
        }      

        /// <summary>
        /// This is true only when the stored setting equals "Local" in any letter case and there is
        /// no authentication token.
        /// </summary>
        public bool IsLocalReportEnabled => string.Compare(LOCAL_REPORT_VALUE, appState.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.SelectedReportGeneration), StringComparison.InvariantCultureIgnoreCase) == 0 && appState.TestFlowHandle.TestFlowAuthenticationToken==null;
    }
}
