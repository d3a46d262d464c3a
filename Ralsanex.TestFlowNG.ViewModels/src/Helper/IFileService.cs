/*
 * File access contract: a root path, opening files and opening report files from a URL.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Helper
{
    public interface IFileService
    {
        string GetRoot();

        void OpenFile(string fileName);

        void OpenReportFile(string reportUrl, string fileName);
    }
}
