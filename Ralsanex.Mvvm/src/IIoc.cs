#region References
using System;
#endregion
namespace Ralsanex.Mvvm {
    /// <summary>
    /// The dependency container the view models, commands and views are bound in and resolved
    /// from.
    /// </summary>
    public interface IIoc : IDisposable {
        T Get<T>();
        object Get(Type type);
        void BindToSelf<T>();
        void BindToSelfAsSingleton<T>();
        void BindAsSingleton<T1, T2>() where T2 : T1;
        void RebindAsSingleton<T1, T2>() where T2 : T1;
        void BindToInstanceAsSingleton<T1>(T1 instance);
        void BindTypeAsSingleton<T>(Type type);
    }
}
