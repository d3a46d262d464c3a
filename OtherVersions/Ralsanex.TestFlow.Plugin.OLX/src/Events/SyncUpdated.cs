/*
 * Mutable event holding two counts, tests synced and total unsynced tests; both can be set after
 * construction.
 */
using System;

namespace Ralsanex.TestFlow.Plugin.OLX.Events
{
    public sealed class SyncUpdated
    {
        public System.Int32 TestSyncedCount { get; set; }
        public System.Int32 TotalUnsyncedTestsCount { get; set; }

        public SyncUpdated()
        {
        }
    }
}
