namespace Ralsanex.Mvvm {
    /// <summary>
    /// Waits for the answer about one permission group; the PermissionsHandler reports it through
    /// OnPermissionResult.
    /// </summary>
    public abstract class PermissionObserver {
        protected PermissionObserver(ApplicationPermission neededPermission) {
            NeededPermission = neededPermission;
        }

        public ApplicationPermission NeededPermission { get; }

        /// <summary>
        /// Null until a result arrives.
        /// </summary>
        public bool? PermissionGranted { get; private set; }

        /// <summary>
        /// True once the observer asked the user itself during the current validation.
        /// </summary>
        protected bool PermissionRequested { get; private set; }

        public virtual void OnPermissionResult(bool granted) {
            PermissionGranted = granted;
        }

        public abstract void ShowPermissionReason();

        protected void RequestPermission(bool force) {
            PermissionRequested = true;
            PermissionsHandler.Current.RequestPermission(this, force);
        }

        internal void ResetRequest() {
            PermissionRequested = false;
        }
    }
}
