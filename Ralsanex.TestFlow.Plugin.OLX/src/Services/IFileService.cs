/*
 * File operations: opening files and remote or local report files, closing a local report, and
 * getting the cache and root paths.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public interface IFileService
    {
        void OpenFile(string fileName);

        void OpenReportFile(string reportUrl, string fileName);

        string GetCachePath();

        string GetRoot();

        void OpenLocalReportFile(string reportUrl, string fileName);

        void CloseLocalReport();
    }
}
