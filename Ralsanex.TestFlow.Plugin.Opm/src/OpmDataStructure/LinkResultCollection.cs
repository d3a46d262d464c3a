/*
 * An ordered list of LinkResult items, serialized as the collection contract
 * OpmLinkResultCollection. Clone builds a new collection, clones each non-null item into it and
 * keeps null entries as null, so the copy has the same count and order.
 */
using System;
using System.Runtime.Serialization;

namespace Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure
{
    using System.Collections.ObjectModel;
    using System.Collections.Generic;

    [Serializable]
    [CollectionDataContractAttribute(Name = "OpmLinkResultCollection")]
    public class LinkResultCollection : Collection<LinkResult>, ICloneable
    {
        #region constructors

        public LinkResultCollection()
        {
        }
        /// <summary>
        /// Collection&lt;T&gt; wraps the passed list instead of copying it, so the new collection
        /// and the list share their contents.
        /// </summary>
        public LinkResultCollection(IList<LinkResult> list) : base(list) { }

        #endregion

        #region ICloneable Methods

        public virtual object Clone()
        {
            // The copy owns a new inner list, even when this instance wraps a list supplied by the
            // caller.
            LinkResultCollection clone = new LinkResultCollection();
            foreach (LinkResult identifier in this.Items)
            {
                if (identifier != null)
                {
                    clone.Add((LinkResult)identifier.Clone());
                }
                else
                {
                    clone.Add(identifier);
                }
            }
            return clone;
        }

        #endregion
    }
}
