using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ralsanex.TestFlow.JobManager.Definitions
{
    /// <summary>
    /// The elements of one kind that a job holds (general properties, test categories, test
    /// identifiers, tests). The elements can be loaded on first use through a registered loader.
    /// Elements are matched by their ObjectUniqueIdentifier.
    /// </summary>
    public class JobEntityCollection<T> : IEnumerable<T> where T : ISynchroObject
    {
        private readonly object lockObj = new object();
        private List<T> items = new List<T>();
        private Func<List<T>> delayLoader;

        /// <summary>
        /// The list itself; a registered loader runs first.
        /// </summary>
        public List<T> MasterItems
        {
            get
            {
                lock (lockObj)
                {
                    if (delayLoader != null)
                    {
                        var loader = delayLoader;
                        delayLoader = null;
                        items = loader() ?? new List<T>();
                    }
                    return items;
                }
            }
        }

        public IEnumerable<T> Items
        {
            get
            {
                lock (lockObj)
                {
                    return MasterItems.ToList();
                }
            }
        }

        /// <summary>
        /// The loader runs when the elements are first needed and replaces what the collection held.
        /// </summary>
        public void RegisterDelayLoading(Func<List<T>> loader)
        {
            lock (lockObj)
            {
                delayLoader = loader;
            }
        }

        /// <summary>
        /// Replaces the elements with the same id and adds the others at the end.
        /// </summary>
        public void Merge(IEnumerable<T> entities)
        {
            if (entities == null)
                return;
            lock (lockObj)
            {
                var list = MasterItems;
                foreach (var entity in entities.ToList())
                {
                    int index = list.FindIndex(item => item.ObjectUniqueIdentifier == entity.ObjectUniqueIdentifier);
                    if (index >= 0)
                        list[index] = entity;
                    else
                        list.Add(entity);
                }
            }
        }

        /// <summary>
        /// Removes the elements with the ids of the given ones.
        /// </summary>
        public void Delete(IEnumerable<T> entities)
        {
            if (entities == null)
                return;
            lock (lockObj)
            {
                var ids = new HashSet<Guid>(entities.Select(entity => entity.ObjectUniqueIdentifier));
                MasterItems.RemoveAll(item => ids.Contains(item.ObjectUniqueIdentifier));
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
