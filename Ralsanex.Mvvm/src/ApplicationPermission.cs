#region References
using System;
#endregion
namespace Ralsanex.Mvvm {
    /// <summary>
    /// Permission groups the application asks the platform for; the Required* values are the
    /// groups that the application's features need.
    /// </summary>
    [Flags]
    public enum ApplicationPermission {
        Storage = 1,
        Camera = 2,
        CourseLocation = 4,
        FineLocation = 8,
        ExtraLocation = 16,
        Network = 32,
        Bluetooth = 64,
        RequiredFileAccessPermission = Storage,
        RequiredPhotoPermission = Storage,
        RequiredCameraPermission = Camera,
        RequiredLocationPermission = CourseLocation | FineLocation
    }
}
