using Ralsanex.TestFlowNG.ViewModels.Jobs;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Checks or unchecks the job set by Initialize; the jobs list keeps one job checked at a time.
    /// </summary>
    public class CheckJobCommand : ExecutingDelegateCommand
    {
        private JobViewModel _jobViewModel;

        public void Initialize(JobViewModel jobViewModel)
        {
            _jobViewModel = jobViewModel;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return _jobViewModel != null;
        }

        protected override void ExecuteInternal(object parameter)
        {
            _jobViewModel.IsChecked = !_jobViewModel.IsChecked;
        }
    }
}
