/*
 * Opens the job status view for a status view model handed in through Initialize. It stays
 * disabled until Initialize is called and while the identifier count is zero. It re-raises
 * CanExecuteChanged whenever that count changes, so bound controls update.
 */
using System.ComponentModel;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Jobs;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class DisplayStatusPopupCommand : ExecutingDelegateCommand
    {
        private readonly ApplicationStates _applicationStates;
        private JobStatusViewModel _statusViewModel;

        public DisplayStatusPopupCommand(ApplicationStates applicationStates)
        {
            _applicationStates = applicationStates;

            ChangeCanExecute(true);
        }

        /// <summary>
        /// Must be called before the command can run; without it CanExecuteInternal returns false.
        /// </summary>
        public void Initialize(JobStatusViewModel statusViewModel)
        {
            _statusViewModel = statusViewModel;
            _statusViewModel.PropertyChanged += _statusViewModel_PropertyChanged;
        }

        void _statusViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == JobStatusViewModel.PropertyIdentifiersCount)
                RaiseCanExecuteChanged();
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return _statusViewModel != null && _statusViewModel.IdentifiersCount > 0;
        }

        protected override void ExecuteInternal(object parameter)
        {
            _applicationStates.PushJobStatus(_statusViewModel);
        }
    }
}
