using Ralsanex.Mvvm;

namespace Ralsanex.Fip.ViewModels.ViewModels
{
    /// <summary>
    /// Hands out the view models bound in the FIP container.
    /// </summary>
    public class ViewModelFactory : Factory
    {
        protected ViewModelFactory(IIoc kernel) : base(kernel)
        {
        }

        public T GetViewModel<T>()
        {
            return Get<T>();
        }
    }
}
