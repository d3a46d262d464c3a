/*
 * Persistence contract for job entities handled as one whole list with no parent id. Updates and
 * saves may keep history, and deletes may keep the row with a flag.
 */
namespace Ralsanex.TestFlow.Persistency
{
    using JobManager.Definitions;
    using System.Collections.Generic;

    internal interface IJobEntitiesPersistencyHandler<T> : IPersistencyHandler where T : ISynchroObject
    {
        List<T> Read();

        bool UpdateJobEntity(T jobentity, bool keepHistory);

        bool SaveJobEntity(IEnumerable<T> jobentity, bool keepHistory);

        bool DeleteJobEntity(T jobEntity, bool keepWithFlag);
    }
}
