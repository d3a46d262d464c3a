/*
 * Exposes the current job manager and loads a job by its Guid.
 */
using System;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    public interface IJobHandler
    {
        IJobManager CurrentJobManager { get; }
        IJob LoadJob(Guid jobId);
    }
}
