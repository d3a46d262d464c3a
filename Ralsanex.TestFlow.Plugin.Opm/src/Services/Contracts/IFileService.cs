namespace Ralsanex.TestFlow.Plugin.Opm.Services.Contracts
{
    /// <summary>
    /// File access for reports. Remote and local report opening are separate operations.
    /// </summary>
    public interface IFileService
    {
        /// <summary>
        /// Opens the file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        void OpenFile(string fileName);

        void OpenReportFile(string reportUrl, string fileName);

        /// <summary>
        /// Local Report Generation file
        /// </summary>
        /// <param name="reportUrl"></param>
        /// <param name="fileName"></param>
        void OpenLocalReportFile(string reportUrl, string fileName);

        /// <summary>
        /// Gets the cache path.
        /// </summary>
        /// <returns></returns>
        string GetCachePath();

        /// <summary>
        /// Local Report Cancel
        /// </summary>
        void CloseLocalReport();
    }
}
