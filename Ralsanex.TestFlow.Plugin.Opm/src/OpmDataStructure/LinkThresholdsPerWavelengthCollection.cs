/*
 * An ordered list of per-wavelength threshold entries, serialized as the collection contract
 * OpmLinkThresholdsPerWavelengthCollection. Clone builds a new list and clones each non-null entry
 * while keeping nulls in place. CreateWavelength works as get-or-add: it returns the entry whose
 * label matches, or else appends a new one, so repeated calls with the same label never create
 * duplicates.
 */
using System;
using System.Runtime.Serialization;

namespace Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure
{
    using System.Collections.ObjectModel;
    using System.Collections.Generic;

    [Serializable]
    [CollectionDataContractAttribute(Name = "OpmLinkThresholdsPerWavelengthCollection")]
    public class LinkThresholdsPerWavelengthCollection : Collection<LinkThresholdsPerWavelength>, ICloneable
    {
        #region constructors

        public LinkThresholdsPerWavelengthCollection()
        {
        }

        /// <summary>
        /// Collection&lt;T&gt; wraps the supplied list, so the two share their contents.
        /// </summary>
        public LinkThresholdsPerWavelengthCollection(IList<LinkThresholdsPerWavelength> list) : base(list) { }


        #endregion

        #region ICloneable Methods

        public virtual object Clone()
        {
            LinkThresholdsPerWavelengthCollection clone = new LinkThresholdsPerWavelengthCollection();
            foreach (LinkThresholdsPerWavelength wavelength in this.Items)
            {
                if (wavelength != null)
                {
                    clone.Add((LinkThresholdsPerWavelength)wavelength.Clone());
                }
                else
                {
                    clone.Add(wavelength);
                }
            }
            return clone;
        }

        /// <summary>
        /// Labels are compared with string ==, which is an exact ordinal match. If "1310" already
        /// exists, asking for "1310" returns that entry, while "1310.0" appends a second entry. A
        /// new entry has both thresholds null.
        /// </summary>
        public LinkThresholdsPerWavelength CreateWavelength(string wavelength)
        {
            foreach (LinkThresholdsPerWavelength wave in this.Items)
            {
                // A null element in the collection makes wave.Wavelength throw
                // NullReferenceException here.
                if (wavelength == wave.Wavelength)
                {
                    return wave;
                }
            }
            LinkThresholdsPerWavelength tpw = new LinkThresholdsPerWavelength()
            { Wavelength = wavelength };
            this.Add(tpw);
            return tpw;
        }

        #endregion
    }
}
