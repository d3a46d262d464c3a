/*
 * Extends ICommand with two variants that run only when CanExecute allows, one synchronous and one
 * awaitable.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Commands
{
    public interface IAsyncCommand : ICommand
    {
        System.Threading.Tasks.Task ExecuteAsyncIfCan(object parameter);

        void ExecuteIfCan(object parameter);
    }
}
