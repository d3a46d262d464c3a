using System;

namespace Ralsanex.TestFlow.JobManager.Definitions
{
    /// <summary>
    /// Base of the job elements: identity, time stamp and synchronisation state.
    /// </summary>
    public abstract class SynchroObject : ISynchroObjectInternal
    {
        public Guid ObjectUniqueIdentifier { get; set; }

        public DateTime TimeStamp { get; set; }

        public byte State { get; set; }

        public bool IsCopyForSync { get; set; }

        public bool IsDeleted { get; set; }

        public string VersionInCompatibleFields { get; set; } = string.Empty;
    }
}
