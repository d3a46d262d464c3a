/*
 * Internal class holding a single byte field for an error code.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.Events
{
    internal sealed class OnFileDownloadFailure
    {
        internal byte FileDownloadErrorCode;

    }
}
