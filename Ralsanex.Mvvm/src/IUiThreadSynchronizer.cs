#region References
using System;
#endregion
namespace Ralsanex.Mvvm {
    /// <summary>
    /// The platform's access to its UI thread.
    /// </summary>
    public interface IUiThreadSynchronizer {
        void RunOnUiThread(Action action);
        void RunOnUiThreadAndSynchronize(Action action);
        bool IsOnUiThread();
    }
}
