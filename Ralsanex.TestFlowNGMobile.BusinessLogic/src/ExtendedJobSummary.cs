/*
 * Pairs a job id with its latest job summary and flags for upward sync, downward sync and
 * visibility. JobModelList.Update reads these objects and keys each model by jobSummary.JobId, not
 * by JobId.
 */
using System;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    class ExtendedJobSummary
    {
        public ExtendedJobSummary(Guid jobId)
        {
            this.JobId = jobId;
        }

        public Guid JobId
        {
            get;
            private set;
        }

        public IJobSummary jobSummary
        {
            set;
            get;
        }

        public bool SyncingUp
        {
            get;
            set;
        }

        public bool SyncingDown
        {
            get;
            set;
        }

        public bool Visible
        {
            get;
            set;
        }

    }
}
