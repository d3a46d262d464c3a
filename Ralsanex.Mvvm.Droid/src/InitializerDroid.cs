#region References
using Android.App;
#endregion
namespace Ralsanex.Mvvm {
    /// <summary>
    /// Initializer of the common code for Android projects.
    /// </summary>
    public static class InitializerDroid {

        /// <summary>
        /// Initializes the platform services for the given main activity.
        /// </summary>
        public static void Init(Activity mainActivity) {
            // Device info is created first, then the UI task runner, then the permission handler,
            // which posts its requests through that runner.
            RunningDeviceDroid.Create();
            InitializerXamarin.Init();
            PermissionHandlerDroid.Create(mainActivity);

        }
    }
}
