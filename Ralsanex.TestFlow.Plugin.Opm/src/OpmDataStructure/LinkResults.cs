/*
 * A data contract named OpmLinkResults that owns one LinkResultCollection and keeps it non-null.
 * The constructor creates the collection, the setter rejects null, and OnDeserialized fills it in
 * when a payload leaves it out. Clone makes a memberwise copy and then swaps in a cloned
 * collection, so the copy's results can change without touching the original's.
 */
using System;
using System.Runtime.Serialization;

namespace Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure
{
    [Serializable]
    [DataContractAttribute(Name = "OpmLinkResults")]
    public class LinkResults : ICloneable
    {
        public LinkResults()
        {
            // Starts with an empty collection so callers can add results without checking for
            // null.
            results = new LinkResultCollection();
        }  

        #region ICloneable Methods

        public virtual object Clone()
        {
            LinkResults clone = (LinkResults)this.MemberwiseClone();

            // Clone strings (deep)
            clone.CloneReferenceMembers();

            return clone;
        }

        /// <summary>
        /// After MemberwiseClone, both objects point to the same collection. Replacing the copy's
        /// reference with LinkResultCollection.Clone also clones each result.
        /// </summary>
        protected virtual void CloneReferenceMembers()
        {
            if (results != null)
            {
                results = (LinkResultCollection)results.Clone();
            }
        }

        #endregion

        #region Data members

        [DataMember(IsRequired = false)]
        public LinkResultCollection Results
        {
            get { return this.results; }
            set
            {
                // Assigning null throws ArgumentNullException, which keeps Results non-null for
                // callers.
                if (value == null)
                { 
                    throw new ArgumentNullException(); 
                }
                this.results = value;
            }
        }
        LinkResultCollection results;

        #endregion

        #region De-Serialization Methods

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Data contract deserialization runs neither the constructor nor, when the member is
            // absent, the setter. This callback restores the non-null rule after reading.
            if (this.results == null)
            {
                this.results = new LinkResultCollection();
            }
        }

        #endregion
    }
}
