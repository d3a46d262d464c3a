/*
 * Extends ICommand with guarded execution entry points, one awaitable and one fire-and-forget.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace Ralsanex.TestFlow.Plugin.Opm.Commands
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsyncIfCan(object parameter);

        void ExecuteIfCan(object parameter);
    }
}
