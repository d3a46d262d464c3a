/*
 * Maps application permission groups onto Android manifest permissions, then checks or requests
 * them through the main activity. Both checking and requesting build their list from permissions
 * that the app's manifest declares but that are not yet granted, keeping only those that belong to
 * the selected groups. A request returns true at once when nothing is missing. Otherwise it posts
 * the system permission dialog to the UI thread and returns null, because the user's answer only
 * arrives later.
 */
#region References
using System.Collections.Generic;
using System.Linq;
using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
#endregion
namespace Ralsanex.Mvvm {
    public class PermissionHandlerDroid : PermissionsHandler {
        readonly Activity _mainActivity;
        PermissionHandlerDroid(Activity mainActivity) {
            _mainActivity = mainActivity;
        }

        public static PermissionHandlerDroid Create(Activity mainActivity) {
            return new PermissionHandlerDroid(mainActivity);
        }
        /// <summary>
        /// A permission value is valid when none of its mapped Android permissions is still
        /// ungranted.
        /// </summary>
        protected override bool ValidatePermission(ApplicationPermission permission) {
            return GetPermissionsToRequest(permission).Count == 0;
        }


        protected override bool? RequestPermission(ApplicationPermission permission, bool force) {
            List<string> permissionsToRequest = GetPermissionsToRequest(permission);
            if(permissionsToRequest.Count <= 0)
                return true;
            // The system request must start on the UI thread, so it is posted here instead of
            // being run on the caller's thread.
            TaskRunner.Current.RunOnUiThread(() => RequestPermissions(permissionsToRequest.ToArray()));
            return null;

        }

        void RequestPermissions(string[] permissions) {
            // The flag is set if any one permission needs a rationale, so the observer shows its
            // reason at most once per request, before the system dialog opens. Android reports a
            // rationale after an earlier denial in which the user did not choose to stop being
            // asked.
            bool showReasonFirstTime = false;
            foreach(string permission in permissions) {
                if(ActivityCompat.ShouldShowRequestPermissionRationale(_mainActivity, permission)) {
                    showReasonFirstTime = true;
                }
            }
            if(showReasonFirstTime) {
                CurrentObserver.ShowPermissionReason();
            }
            // Request code 0 is used for every request made by this handler.
            _mainActivity.RequestPermissions(permissions, 0);

        }
        /// <summary>
        /// Starts from the manifest permissions that are not granted; when that set is empty, the
        /// method returns early and every group counts as granted.
        /// </summary>
        List<string> GetPermissionsToRequest(ApplicationPermission permission) {
            List<string> permissionsToRequest = new List<string>();
            List<string> refusedPermissions = GetRefusedPermissions();
            if(refusedPermissions.Count <= 0) {
                return permissionsToRequest;
            }
            if(IsPermissionSet(permission, ApplicationPermission.Storage)) {
                CheckPermissionToAdd(refusedPermissions, permissionsToRequest, Manifest.Permission.ReadExternalStorage);
                CheckPermissionToAdd(refusedPermissions, permissionsToRequest, Manifest.Permission.WriteExternalStorage);
            }
            if(IsPermissionSet(permission, ApplicationPermission.RequiredLocationPermission)) {
                CheckPermissionToAdd(refusedPermissions, permissionsToRequest, Manifest.Permission.AccessCoarseLocation);
                CheckPermissionToAdd(refusedPermissions, permissionsToRequest, Manifest.Permission.AccessFineLocation);
            }
            if(IsPermissionSet(permission, ApplicationPermission.Network)) {
                CheckPermissionToAdd(refusedPermissions, permissionsToRequest, Manifest.Permission.AccessWifiState);
                CheckPermissionToAdd(refusedPermissions, permissionsToRequest, Manifest.Permission.AccessNetworkState);
                CheckPermissionToAdd(refusedPermissions, permissionsToRequest, Manifest.Permission.ChangeNetworkState);
                CheckPermissionToAdd(refusedPermissions, permissionsToRequest, Manifest.Permission.ChangeWifiState);
                // Location permissions appear in three groups. CheckPermissionToAdd skips entries
                // that are already listed, so asking for Network and Bluetooth together still
                // lists coarse and fine location only once.
                CheckPermissionToAdd(refusedPermissions, permissionsToRequest, Manifest.Permission.AccessCoarseLocation);
                CheckPermissionToAdd(refusedPermissions, permissionsToRequest, Manifest.Permission.AccessFineLocation);
            }
            if(IsPermissionSet(permission, ApplicationPermission.Bluetooth)) {
                CheckPermissionToAdd(refusedPermissions, permissionsToRequest, Manifest.Permission.Bluetooth);
                CheckPermissionToAdd(refusedPermissions, permissionsToRequest, Manifest.Permission.AccessCoarseLocation);
                CheckPermissionToAdd(refusedPermissions, permissionsToRequest, Manifest.Permission.AccessFineLocation);
            }
            if(IsPermissionSet(permission, ApplicationPermission.Camera)) {
                CheckPermissionToAdd(refusedPermissions, permissionsToRequest, Manifest.Permission.Camera);
            }

            return permissionsToRequest;
        }

        /// <summary>
        /// Adds a permission only when it is ungranted and not yet queued. A permission the
        /// manifest does not declare can never be in the refused list, so it is never requested.
        /// </summary>
        void CheckPermissionToAdd(List<string> refusedPermissions, List<string> permissionsToRequest, string permission) {
            if(refusedPermissions.Contains(permission) && !permissionsToRequest.Contains(permission)) {
                permissionsToRequest.Add(permission);
            }
        }
        public List<string> GetRefusedPermissions() {
            List<string> deniedPermissions = new List<string>();
            // On API 22 and lower, permissions are granted at install time, so nothing is reported
            // as refused.
            if(Build.VERSION.SdkInt <= BuildVersionCodes.LollipopMr1) {
                return deniedPermissions;
            }
            PackageInfo info = _mainActivity.PackageManager.GetPackageInfo(_mainActivity.PackageName, PackageInfoFlags.Permissions);
            // RequestedPermissions is null when the manifest declares no permissions, which yields
            // an empty list.
            if(null == info.RequestedPermissions) {
                return deniedPermissions;
            }
            foreach(string permission in info.RequestedPermissions) {
                if(!IsSelfPermissionGranted(permission)) {
                    deniedPermissions.Add(permission);
                }
            }
            return deniedPermissions;
        }

        bool IsSelfPermissionGranted(string permission) {
            bool status = true;
            // On devices older than API 23 every permission counts as granted, because status
            // keeps its initial true.
            if(Build.VERSION.SdkInt >= BuildVersionCodes.M) {
                // An app that targets API 23 or higher uses the activity's runtime check. An app
                // with an older target uses the AndroidX PermissionChecker on the application
                // context instead.
                if(_mainActivity.PackageManager.GetPackageInfo(_mainActivity.PackageName, 0).ApplicationInfo.TargetSdkVersion >= BuildVersionCodes.M) {
                    status = _mainActivity.CheckSelfPermission(permission) == Permission.Granted;
                }
                else {
                    status = PermissionChecker.CheckSelfPermission(_mainActivity.ApplicationContext, permission) == PermissionChecker.PermissionGranted;
                }
            }
            return status;
        }

    }
}
