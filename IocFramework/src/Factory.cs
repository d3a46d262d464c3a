/*
 * Gives derived factories the container passed in, plus a Get<T> that resolves directly from it.
 */
namespace IocFramework
{
    public abstract class Factory : Ralsanex.Mvvm.Factory
    {
        protected readonly IIoc Kernel;

        protected Factory(IIoc kernel) : base(kernel)
        {
            Kernel = kernel;
        }

        public T Get<T>()
        {
            return Kernel.Get<T>();
        }
    }
}
