/*
 * Requests each permission an extension declares, one at a time, and blocks until each one is
 * answered. ValidateExtensionPermission creates an observer per permission and passes it to
 * PermissionsHandler. It then waits on the observer's AutoResetEvent, which OnPermissionResult
 * sets after the base class records the answer. The first denial shows a camera or location
 * message and stops the loop with false; an extension with no permissions passes.
 */
using System.Threading;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowMobile.SDK;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNGMobile.BusinessLogic.SDK;

namespace Ralsanex.TestFlowNG.ViewModels.Extensions
{
    public class ExtensionPermissionObserver : PermissionObserver
    {
        /// <summary>
        /// Signalled once per result; WaitPermissionGranted consumes the signal.
        /// </summary>
        private readonly AutoResetEvent _autoResetEvent;
        private readonly TestFlowDialogService _dialogService;
        public ExtensionPermissionObserver(ApplicationPermission neededPermission, TestFlowDialogService dialogService)
            : base(neededPermission)
        {
            _dialogService = dialogService;
            _autoResetEvent = new AutoResetEvent(false);
        }

        public override void OnPermissionResult(bool granted)
        {
            base.OnPermissionResult(granted);
            _autoResetEvent.Set();
        }

        private bool WaitPermissionGranted()
        {
            _autoResetEvent.WaitOne();
            // No recorded result and a denial both count as not granted.
            return PermissionGranted.HasValue && PermissionGranted.Value;
        }

        public void DisplayPermissionErrorMessage()
        {
            // Permissions other than camera and the location kinds show no message.
            switch (NeededPermission)
            {
                case ApplicationPermission.Camera:                    
                    _dialogService.ShowDialog(Dialog.DialogMessage.ExtensionAccessCamera);
                    break;
                case ApplicationPermission.CourseLocation:
                case ApplicationPermission.FineLocation:
                case ApplicationPermission.ExtraLocation:
                    _dialogService.ShowDialog(Dialog.DialogMessage.ExtensionAccessLocation);
                    break;                
            }
        }

        public override void ShowPermissionReason()
        {
            
        }

        /// <summary>
        /// Validate if extension has permission or not.
        /// if not then request permission from user.
        /// </summary>
        public static bool ValidateExtensionPermission(TestExtensionProxy extension, TestFlowDialogService dialogService)
        {
            // Each request blocks while waiting, so the loop runs off the UI thread; Result then
            // blocks the caller until every permission is granted or one is refused.
            return TaskRunner.Current.RunNotOnUiThread(() =>
            {
                foreach (var permission in extension.Permissions)
                {
                    var observer = new ExtensionPermissionObserver(permission.ToApplicationPermission(),
                        dialogService);

                    PermissionsHandler.Current.RequestPermission(observer, true);

                    if (!observer.WaitPermissionGranted())
                    {
                        observer.DisplayPermissionErrorMessage();
                        return false;
                    }
                }
                return true;
            }).Result;
        }
    }
}
