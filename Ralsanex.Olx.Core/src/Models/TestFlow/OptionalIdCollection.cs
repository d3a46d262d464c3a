/*
 * A serializable data-contract list of OptionalId items; Clone yields a new list holding a clone
 * of each item, with null entries copied as null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Ralsanex.Olx.Core.Models.TestFlow
{
    /// <summary>
    /// A list of OptionalIds
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "OlxOptionalIdCollection")]
    public class OptionalIdCollection : Collection<OptionalId>, ICloneable
    {
        public OptionalIdCollection()
            : base()
        {
        }

        /// <summary>
        /// The list passed in is wrapped, not copied, as Collection&lt;T&gt; does, so edits through
        /// either show in both.
        /// </summary>
        public OptionalIdCollection(IList<OptionalId> list)
            : base(list)
        {
        }

        #region ICloneable Members

        public virtual object Clone()
        {
            OptionalIdCollection result = new OptionalIdCollection();
            foreach (OptionalId item in this.Items)
            {
                // Keeping nulls in place leaves the clone with the same length and order as this
                // list.
                if (item != null) result.Add((OptionalId)item.Clone());
                else result.Add(item);
            }
            return result;
        }

        #endregion
    }
}
