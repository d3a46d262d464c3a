namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    /// <summary>
    /// Sync state of a job; the two syncing values give the direction, NoConnection an unsynced
    /// job while offline.
    /// </summary>
    public enum SyncStatus
    {
        None,
        Synced,
        SyncingUp,
        SyncingDown,
        Unsynched,
        NoConnection
    }
}
