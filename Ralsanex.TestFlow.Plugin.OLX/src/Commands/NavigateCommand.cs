/*
 * Calls the supplied navigation action with the page name fixed at construction. The Execute
 * parameter is ignored and CanExecute is not checked.
 */
using System;
using Ralsanex.Mvvm;

namespace Ralsanex.TestFlow.Plugin.OLX.Commands
{
    public class NavigateCommand : DelegateCommand
    {
        private readonly Action<string> navigate;
        private readonly string pageName;

        public NavigateCommand(Action<string> navigate, string page) : base()
        {
            this.navigate = navigate;
            this.pageName = page;
            ChangeCanExecute(true);
        }

        public override void Execute(object parameter)
        {
            navigate(pageName);
        }
    }
}
