/*
 * Command for going back from a popup page. It asks the navigator's current popup whether it may
 * go back, and then tells that popup to go back. It also raises CanExecuteChanged whenever
 * ApplicationStates reports a change to the popup page, so anything bound to the command checks
 * again.
 */
using System.ComponentModel;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNGMobile.App.Interface;
using Ralsanex.TestFlowNGMobile.App.Navigation;
using Ralsanex.TestFlowNGMobile.App.Views.Common;

namespace Ralsanex.TestFlowNGMobile.App.Commands
{
    internal class GoBackOnPopupCommand : ExecutingDelegateCommand
    {
        private readonly ApplicationStates _appStates;
        private readonly INavigator _navigator;

        public GoBackOnPopupCommand(ApplicationStates appStates, INavigator navigator)
        {
            _appStates = appStates;
            _navigator = navigator;
            _appStates.PropertyChanged += AppStatesOnChanged;
        }

        private void AppStatesOnChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other ApplicationStates property changes are ignored, because only the popup page
            // affects CanExecuteInternal.
            if (e.PropertyName == ApplicationStates.PropertyPopupPage)
            {
                RaiseCanExecuteChanged();
            }
        }

        public bool IsPopup()
        {
            // Reads ApplicationStates rather than the navigator, which CanExecuteInternal and
            // ExecuteInternal use.
            return _appStates.CurrentPopupPage != ApplicationStates.PopupPage.None;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            var validateGoBackPage = _navigator.PopupPage as IValidateGoBackPage;
            // If there is no popup, or the popup does not implement IValidateGoBackPage, the
            // command is allowed to run.
            return validateGoBackPage == null || validateGoBackPage.CanGoBack();
        }

        protected override void ExecuteInternal(object parameter)
        {
            var goBackPage = _navigator.PopupPage as IGoBackPage;
            // If the popup does not implement IGoBackPage, executing does nothing.
            goBackPage?.GoBack();
        }
    }
}
