namespace Ralsanex.Mvvm {
    /// <summary>
    /// Checks and requests permissions through the platform's subclass, which becomes Current when
    /// created, and reports the results to the observer.
    /// </summary>
    public abstract class PermissionsHandler {
        protected PermissionsHandler() {
            Current = this;
        }

        public static PermissionsHandler Current { get; private set; }

        /// <summary>
        /// The observer of the request in progress.
        /// </summary>
        protected PermissionObserver CurrentObserver { get; private set; }

        protected abstract bool ValidatePermission(ApplicationPermission permission);

        /// <summary>
        /// True or false when the answer is known at once, null when it will come later.
        /// </summary>
        protected abstract bool? RequestPermission(ApplicationPermission permission, bool force);

        protected static bool IsPermissionSet(ApplicationPermission value, ApplicationPermission flag) {
            return (value & flag) != 0;
        }

        /// <summary>
        /// Tells the observer whether its permissions are granted now, without asking the user.
        /// </summary>
        public void ValidateObserverPermission(PermissionObserver observer) {
            CurrentObserver = observer;
            observer.ResetRequest();
            observer.OnPermissionResult(ValidatePermission(observer.NeededPermission));
        }

        /// <summary>
        /// Asks the platform for the observer's permissions and reports the answer when it is known
        /// at once.
        /// </summary>
        public void RequestPermission(PermissionObserver observer, bool force) {
            CurrentObserver = observer;
            bool? granted = RequestPermission(observer.NeededPermission, force);
            if(granted.HasValue) {
                observer.OnPermissionResult(granted.Value);
            }
        }
    }
}
