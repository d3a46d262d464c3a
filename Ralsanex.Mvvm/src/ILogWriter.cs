namespace Ralsanex.Mvvm {
    /// <summary>
    /// Where the Log sends its entries.
    /// </summary>
    public interface ILogWriter {
        void Write(LogLevel logLevel, string category, string tag, string message);
    }
}
