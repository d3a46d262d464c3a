/*
 * Extension page for test view models. It adds up and down toolbar buttons bound to the
 * previous-test and next-test commands. On initialization it clears its content and tries to
 * dismiss an extension error, and it asks the view model whether back navigation is allowed.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Extensions;
using Ralsanex.TestFlowNGMobile.App.Interface;
using Ralsanex.TestFlowNGMobile.App.Views.Common;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    class TestExtensionPage : ExtensionBasePage<TestExtensionViewModel>, IValidateGoBackPage
    {
        public TestExtensionPage(INavigator navigator, TestFlowDialogService dialogService) 
            : base(navigator, dialogService)
        {
            var previousCommand = new ToolbarItem
            {
                Icon = new FileImageSource{ File = "ic_tfm_arrow_collapse_up_white.png" },
            };
            // The binding path resolves against BindingContext, so the command is only attached
            // once the view model is bound.
            previousCommand.SetBinding(MenuItem.CommandProperty, TestExtensionViewModel.PropertyPreviousTestCommand);

            var nextCommand = new ToolbarItem
            {
                Icon = new FileImageSource { File = "ic_tfm_arrow_expand_down_white.png" },
            };
            nextCommand.SetBinding(MenuItem.CommandProperty, TestExtensionViewModel.PropertyNextTestCommand);

            // These are primary items, so the base class's context-menu rebuild, which removes
            // only secondary items, leaves them alone.
            ToolbarItems.Add(previousCommand);
            ToolbarItems.Add(nextCommand);
        }

        /// <summary>
        /// Content is cleared later on the UI thread. The result is true only when no error was
        /// dismissed: if DismissError returns true, Initialize returns false.
        /// </summary>
        public bool Initialize()
        {
            TaskRunner.Current.RunOnUiThread(() =>
            {
                Content = null;
            });
            return !TryDismissError();
        }

        protected override void ViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.ViewModelOnPropertyChanged(sender, e);
            // Runs after the base dispatch, so main-view, modal and menu refreshes are still
            // handled.
            if (e.PropertyName == TestExtensionViewModel.PropertyExtensionInError)
            {
                TaskRunner.Current.RunOnUiThread(() =>
                {
                    TryDismissError();
                });
            }
        }

        private bool TryDismissError()
        {
            // Comparing with true turns a missing view model (null) into false.
            return ViewModel?.DismissError() == true;
        }

        public bool CanGoBack()
        {
            if (ViewModel ==  null)
                return true;
            return ViewModel.CanGoBack();
        }
    }
}
