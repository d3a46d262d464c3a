/*
 * Names sync actions: none, create or delete locally or remotely, or sync.
 */
namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    public enum SyncOperation
    {
        None,
        CreateLocal,
        CreateRemote,
        Sync,
        DeleteLocal,
        DeleteRemote
    }
}
