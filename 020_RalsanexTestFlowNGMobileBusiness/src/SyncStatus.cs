namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    /// <summary>
    /// Sync state of a job; the two syncing values give the direction.
    /// </summary>
    public enum SyncStatus
    {
        None,
        Synced,
        SyncingUp,
        SyncingDown,
        Unsynched
    }
}
