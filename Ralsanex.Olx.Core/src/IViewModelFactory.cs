/*
 * Creates a view model of type T for the given view.
 */
namespace Ralsanex.Olx.Core
{
    public interface IViewModelFactory
    {

        T CreateViewModel<T>(IView view) where T : IViewModel;
    }
}
