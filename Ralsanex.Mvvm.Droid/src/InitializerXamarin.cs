/*
 * Installs a thread-pool task runner tied to the Xamarin.Forms main thread, so shared code can
 * reach the UI. The nested synchronizer either queues an action there or blocks the caller until
 * the queued action has run.
 */
#region References

using System.Threading;
using Xamarin.Forms;
#endregion
namespace Ralsanex.Mvvm {

    /// <summary>
    /// Initializer of the common code for Xamarin Android projects.
    /// </summary>
    public static class InitializerXamarin {

        public static void  Init() {
            TaskRunnerThreadPool.Create(new UiSynchronizer());
        }

        class UiSynchronizer : IUiThreadSynchronizer {
            public void RunOnUiThread(System.Action action) {
                Device.BeginInvokeOnMainThread(action);
            }

            public void RunOnUiThreadAndSynchronize(System.Action action) {
                // The caller blocks on this event until the queued lambda has run the action on
                // the main thread and set it.
                using(var waitHandle = new AutoResetEvent(false)) {
                    RunOnUiThread(() => {
                        action();
                        waitHandle.Set();
                    });
                    waitHandle.WaitOne();
                }
            }

            public bool IsOnUiThread() {
                return Android.OS.Looper.MainLooper.IsCurrentThread;
            }
        }

    }

}
