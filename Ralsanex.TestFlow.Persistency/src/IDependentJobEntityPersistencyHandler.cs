/*
 * Describes persistence for job entities filed under a parent entity's Guid. Reading, updating,
 * saving and deleting all go through that dependent-entity id, and writes can optionally keep
 * history.
 */
namespace Ralsanex.TestFlow.Persistency
{
    using JobManager.Definitions;
    using System;
    using System.Collections.Generic;

    internal interface IDependentJobEntityPersistencyHandler<T> : IPersistencyHandler where T : ISynchroObject
    {
        List<T> Read(Guid dependentEntityUniqueId);

        bool UpdateJobEntity(T jobEntity, Guid dependentEntityUniqueId, bool keepHistory);

        bool SaveJobEntity(IEnumerable<T> jobEntity, Guid dependentEntityUniqueId, bool keepHistory);

        bool DeleteJobEntity(Guid dependentEntityUniqueId);
    }
}
