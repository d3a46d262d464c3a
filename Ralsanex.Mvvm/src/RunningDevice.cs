namespace Ralsanex.Mvvm {
    /// <summary>
    /// The device the application runs on; the platform's subclass becomes Current when created.
    /// </summary>
    public abstract class RunningDevice {
        readonly PlatformInfo _info;

        protected RunningDevice(PlatformInfo info) {
            _info = info;
            Current = this;
        }

        public static RunningDevice Current { get; private set; }

        public PlatformOS OsVersion => _info.OsVersion;

        public abstract void KillApplication();

        public abstract T GetAppContext<T>() where T : class;
    }
}
