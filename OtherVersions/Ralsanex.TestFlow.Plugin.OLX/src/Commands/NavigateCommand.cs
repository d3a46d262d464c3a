/*
 * A command that calls the navigation delegate with the page name captured at construction,
 * ignoring both the execute parameter and the enabled state.
 */
using System;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;

namespace Ralsanex.TestFlow.Plugin.OLX.Commands
{
    public class NavigateCommand : DelegateCommand
    {
        private readonly Action<string> navigate;
        private readonly string pageName;

        public NavigateCommand(Action<string> navigate, string page)
        {
            this.navigate = navigate;
            pageName = page;
            ChangeCanExecute(true);
        }

        public override void Execute(object parameter)
        {
            navigate(pageName);
        }
    }
}
