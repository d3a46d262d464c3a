/*
 * Holds a job's name, id, sync state, operation and hint as one settable record with no logic of
 * its own.
 */
using Ralsanex.TestFlow.JobManager.Client;
using System;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    internal class SyncModel
    {
        internal string JobName { get; set; }
        internal Guid JobId { get; set; }
        internal JobSyncState SyncState { get; set; }
        internal SyncOperation Operation { get; set; }
        internal string Hint { get; set; }
    }
}
