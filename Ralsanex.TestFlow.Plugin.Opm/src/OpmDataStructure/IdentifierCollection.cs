/*
 * An ordered list of Identifier items, serialized as the collection contract
 * OpmIdentifierCollection. Clone builds a new collection and clones each item, so editing a copy's
 * identifiers leaves the source unchanged.
 */
using System;
using System.Runtime.Serialization;

namespace Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure
{
    using System.Collections.ObjectModel;
    using System.Collections.Generic;

    [Serializable]
    [CollectionDataContractAttribute(Name = "OpmIdentifierCollection")]
    public class IdentifierCollection : Collection<Identifier>, ICloneable
    {
        #region constructors

        public IdentifierCollection()
        {
        }

        /// <summary>
        /// Collection&lt;T&gt; wraps the given list rather than copying it, so later changes to
        /// either one show in the other.
        /// </summary>
        public IdentifierCollection(IList<Identifier> list) : base(list) { }

        #endregion

        #region ICloneable Methods

        /// <summary>
        /// Null entries are copied as null in the same positions, so the clone's count and order
        /// match the source. The result always owns a fresh inner list, even when the source wraps
        /// an external one.
        /// </summary>
        public virtual object Clone()
        {
            IdentifierCollection clone = new IdentifierCollection();
            foreach (Identifier identifier in this.Items)
            {
                if (identifier != null)
                {
                    clone.Add((Identifier)identifier.Clone());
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
