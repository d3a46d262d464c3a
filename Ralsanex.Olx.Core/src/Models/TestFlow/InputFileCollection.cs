/*
 * A serializable data-contract list of InputFile items; Clone builds a new list with each item
 * cloned, keeping null entries where they were.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Ralsanex.Olx.Core.Models.TestFlow
{
    /// <summary>
    /// A list of files representing input files that drive a test.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "OlxInputFileCollection")]
    public class InputFileCollection : Collection<InputFile>, ICloneable
    {
        public InputFileCollection()
            : base()
        {
        }

        /// <summary>
        /// Collection&lt;T&gt; wraps the given list instead of copying it, so changes made through
        /// either one show in both.
        /// </summary>
        public InputFileCollection(IList<InputFile> list)
            : base(list)
        {
        }

        #region ICloneable Members

        public virtual object Clone()
        {
            InputFileCollection result = new InputFileCollection();
            foreach (InputFile item in this.Items)
            {
                // Nulls are added unchanged so the copy keeps the same count and positions.
                if (item != null) result.Add((InputFile)item.Clone());
                else result.Add(item);
            }
            return result;
        }

        #endregion
    }
}
