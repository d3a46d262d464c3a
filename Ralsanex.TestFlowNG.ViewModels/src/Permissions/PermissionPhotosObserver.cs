/*
 * Handles the photo permission result. A first denial asks once more with RequestPermission(true)
 * and stops there. A grant, or a denial after that request, is reported through
 * OnPermissionGranted before the base handler runs.
 */
using System;
using Ralsanex.Mvvm;

namespace Ralsanex.TestFlowNG.ViewModels.Permissions
{
    public class PermissionPhotosObserver : PermissionObserver
    {
        public Action<bool> OnPermissionGranted;

        public PermissionPhotosObserver() : base(ApplicationPermission.RequiredPhotoPermission)
        {
        }

        public override void OnPermissionResult(bool granted)
        {
            if (!granted)
            {
                if (!PermissionRequested)
                {
                    // Returning here skips both the callback and the base call for this result.
                    RequestPermission(true);
                    return;
                }
                else
                {
                    OnPermissionGranted?.Invoke(false);
                }
            }
            else
            {
                OnPermissionGranted?.Invoke(true);
            }

            // The base handler is passed true even after a reported denial.
            base.OnPermissionResult(true);
        }

        public override void ShowPermissionReason()
        {
        }
    }
}
