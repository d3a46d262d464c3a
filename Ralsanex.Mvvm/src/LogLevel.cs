namespace Ralsanex.Mvvm {
    /// <summary>
    /// Severity of a log entry, lowest first.
    /// </summary>
    public enum LogLevel {
        Debug,
        Info,
        Error,
        Fatal
    }
}
