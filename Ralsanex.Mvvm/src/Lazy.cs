#region References
using System;
#endregion
namespace Ralsanex.Mvvm {
    /// <summary>
    /// Value created by the factory on first read, once, thread-safe.
    /// </summary>
    public class Lazy<T> : System.Lazy<T> {
        public Lazy(Func<T> factory) : base(factory) {
        }
    }
}
