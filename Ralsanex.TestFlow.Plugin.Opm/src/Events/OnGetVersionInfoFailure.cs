/*
 * Internal class with one byte error-code field named FileDownloadErrorCode.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.Events
{
    internal sealed class OnGetVersionInfoFailure
    {
        internal byte FileDownloadErrorCode;
    }
}
