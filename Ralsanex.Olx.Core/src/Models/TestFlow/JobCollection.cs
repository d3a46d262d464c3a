/*
 * A serializable data-contract list of Job items; Clone returns a separate list in which every
 * non-null Job is itself cloned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Ralsanex.Olx.Core.Models.TestFlow
{
    /// <summary>
    /// A list of Jobs that go into a Profile RSLX.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "OlxJobCollection")]
    public class JobCollection : Collection<Job>, ICloneable
    {
        public JobCollection()
            : base()
        {
        }

        /// <summary>
        /// Wraps the given list without copying it, as Collection&lt;T&gt; does, so both views
        /// share the same items.
        /// </summary>
        public JobCollection(IList<Job> list)
            : base(list)
        {
        }

        #region ICloneable Members

        public virtual object Clone()
        {
            JobCollection result = new JobCollection();
            foreach (Job item in this.Items)
            {
                // A null entry stays null in the copy, which keeps indexes aligned with the
                // source.
                if (item != null) result.Add((Job)item.Clone());
                else result.Add(item);
            }
            return result;
        }

        #endregion
    }
}
