/*
 * Closes the modal page above the given page through that page's navigation; it can always run and
 * never raises CanExecuteChanged.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace FipMobile.Commands
{
    /// <summary>
    /// Closes the modal page that shows the given page.
    /// </summary>
    public class SimpleCloseCmd : ICommand
    {
        private readonly Page _page;

        public SimpleCloseCmd(Page page)
        {
            _page = page;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public virtual void Execute(object parameter)
        {
            // The pop is started but not awaited, so Execute returns before the page is gone.
            _page.Navigation.PopModalAsync();
        }
    }
}
