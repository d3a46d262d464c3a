/*
 * Navigates to one target chosen by Initialize. Each overload sets its own field and clears the
 * other, so at most one of a page and a modal page is set. Execution shows the modal page if one
 * is set, makes the job list the root page, and pushes any other page.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Shows the page or modal page set by Initialize; the job list becomes the root page again.
    /// </summary>
    public class PushPageCommand : ExecutingDelegateCommand
    {
        private readonly ApplicationStates _appStates;
        private ApplicationStates.Page? _page;
        private ApplicationStates.ModalPage? _modalPage;

        public PushPageCommand(ApplicationStates appStates)
        {
            _appStates = appStates;
        }

        public void Initialize(ApplicationStates.Page page)
        {
            _page = page;
            _modalPage = null;
        }

        public void Initialize(ApplicationStates.ModalPage modalPage)
        {
            _modalPage = modalPage;
            _page = null;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return _page.HasValue || _modalPage.HasValue;
        }

        protected override void ExecuteInternal(object parameter)
        {
            // A modal page takes precedence. Otherwise _page is read with Value, which throws
            // InvalidOperationException if neither Initialize overload has run.
            if (_modalPage.HasValue)
            {
                _appStates.PushModalPage(_modalPage.Value);
            }
            else if (_page.Value == ApplicationStates.Page.JobList)
            {
                _appStates.SetRootPage(_page.Value);
            }
            else
            {
                _appStates.PushPage(_page.Value);
            }
        }
    }
}
