/*
 * A serializable data-contract list of Test items; Clone creates a new list and fills it with a
 * clone of each Test, keeping nulls in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Ralsanex.Olx.Core.Models.TestFlow
{
    /// <summary>
    /// A list of tests
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "OlxTestCollection")]
    public class TestCollection : Collection<Test>, ICloneable
    {
        public TestCollection()
            : base()
        {
        }

        /// <summary>
        /// Collection&lt;T&gt; wraps this list instead of copying it, so both share one set of
        /// entries.
        /// </summary>
        public TestCollection(IList<Test> list)
            : base(list)
        {
        }

        #region ICloneable Members

        public virtual object Clone()
        {
            TestCollection result = new TestCollection();
            foreach (Test item in this.Items)
            {
                // Null entries are carried over so positions match between the original and the
                // copy.
                if (item != null) result.Add((Test)item.Clone());
                else result.Add(item);
            }
            return result;
        }

        #endregion
    }
}
