/*
 * Enumerations of platform type, OS version and manufacturer, and a settable record of these
 * together with the serial number and the application's version and build. RunningDevice reads
 * OsVersion from that record.
 */
namespace Ralsanex.Mvvm {
    public enum PlatformType {
        AndroidApp
    }

    public enum PlatformOS {
        Android,
        Android23,
        iOS,
        Windows10,
        WindowsPhone81
    }

    public enum PlatformManufacturer {
        GOOGLE,
        SAMSUNG,
        LG,
        OTHERS
    }

    /// <summary>
    /// What the platform reports about the device and the application.
    /// </summary>
    public class PlatformInfo {
        public PlatformType PlatformType { get; set; }
        public PlatformOS OsVersion { get; set; }
        public string SerialNumber { get; set; }
        public PlatformManufacturer PlatformManufacturer { get; set; }
        public string ApplicationVersion { get; set; }
        public string ApplicationBuild { get; set; }
    }
}
