/*
 * Pairs an entity with the Guid of the parent entity it belongs to, so rows read from a table can
 * be returned together with their owner. DependentSyncEntity only accepts sync objects, while
 * DependentEntity takes any type.
 */
namespace Ralsanex.TestFlow.Persistency
{
    using System;
    using Ralsanex.TestFlow.JobManager.Definitions;

    internal struct DependentSyncEntity<T> where T : ISynchroObject
    {
        public DependentSyncEntity(Guid dependentGuid, T entity) : this()
        {
            this.DependentGuid = dependentGuid;
            this.Entity = entity;
        }

        public Guid DependentGuid { get; private set; }

        public T Entity { get; private set; }
    }

    internal struct DependentEntity<T>
    {
        public DependentEntity(Guid dependentGuid, T entity) : this()
        {
            this.DependentGuid = dependentGuid;
            this.Entity = entity;
        }

        public Guid DependentGuid { get; private set; }

        public T Entity { get; private set; }
    }
}
