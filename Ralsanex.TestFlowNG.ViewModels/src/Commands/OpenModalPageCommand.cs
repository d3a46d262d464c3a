/*
 * Base for commands that push a modal page. By default it is available only when no modal page is
 * open, and it is re-evaluated whenever the selected page or selected modal page changes.
 */
using System.ComponentModel;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public abstract class OpenModalPageCommand : ExecutingDelegateCommand
    {
        protected readonly ApplicationStates AppStates;

        protected OpenModalPageCommand(ApplicationStates appStates)
        {
            AppStates = appStates;
            // This subscription is what makes bound controls refresh after navigation.
            AppStates.PropertyChanged += AppStatesOnChanged;
        }

        private void AppStatesOnChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ApplicationStates.PropertySelectedPage || e.PropertyName == ApplicationStates.PropertySelectedModalPage)
                RaiseCanExecuteChanged();
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return AppStates.SelectedModalPage == ApplicationStates.ModalPage.None;
        }
    }
}
