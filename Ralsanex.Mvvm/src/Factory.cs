/*
 * Base for factories that resolve objects of any type from the container given.
 */
namespace Ralsanex.Mvvm {
    public abstract class Factory {
        protected readonly IIoc Kernel;

        protected Factory(IIoc kernel) {
            Kernel = kernel;
        }

        public T Get<T>() {
            return Kernel.Get<T>();
        }
    }
}
