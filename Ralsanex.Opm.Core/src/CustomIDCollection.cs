using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using Ralsanex.Kernos;
using Ralsanex.Opm.Core;

namespace Ralsanex.Opm.Core
{
    /// <summary>
    ///  This class is an ordered list of CustomIDs
    /// </summary>
    /// <remarks>
    ///  This class is an ordered list of CustomIDs that can be viewed as columns in a data grid for UI purposes.
    ///  <p>Unless you are implementing your own equipment communications you will never have to use this class. Please see Opm Overview for more information.</p>
    /// </remarks>
    [Serializable]
    [ComVisible(true)]
    [Guid("9D84A85F-A8EB-4F62-BEBA-979F2AF9D6B5")]
    [CollectionDataContract(Name = "CustomFields")]
    public class CustomIDCollection : Collection<CustomID>, ICloneable, ISerializableInfo, IDeserializationCallback
    {
        /// <summary>
        /// Holds the deserialized items until OnDeserialization adds them. It is NonSerialized, so
        /// it is never written itself.
        /// </summary>
        [NonSerialized]
        private CustomID[] loadedItems;

        /// <summary>
        ///  Creates an instance of this class
        /// </summary>
        /// <remarks>
        ///  <p>Unless you are implementing your own equipment communications you will never have to use this class. Please see Opm Overview for more information.</p>
        /// </remarks>
        public CustomIDCollection() : base() { }

        /// <summary>
        ///  Creates an instance of this class based on the list of CustomIDs provided in list
        /// </summary>
        /// <param name="list"></param>
        /// <remarks>
        ///  <p>Unless you are implementing your own equipment communications you will never have to use this class. Please see Opm Overview for more information.</p>
        /// </remarks>
        public CustomIDCollection(IList<CustomID> list) : base(list) { }

		[CLSCompliant(false)]
        protected CustomIDCollection(ISerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            // Items are buffered here rather than added at once, so they join the collection only
            // after the whole graph has been read.
            loadedItems = (CustomID[])info.GetValue("items", typeof(CustomID[]));
        }
        /// <summary>
        /// Required by Managed C++ bindings to support deserializing;
        /// otherwise this method has NO effect in C# for deserializing.
        /// In general, this method should not be called
        /// </summary>
        /// <param name="sender">the object reading data in a serialized form</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void OnDeserialization(object sender)
        {
            // The field is null when the instance was not deserialized or the items were already
            // applied, which makes extra calls a no-op.
            if (this.loadedItems == null)
            {
                return;
            }

            foreach (CustomID item in this.loadedItems)
            {
                this.Add(item);
            }

            // Clearing the buffer keeps a second call from adding every item again.
            this.loadedItems = null;
        }

        [CLSCompliant(false)]
        public virtual void GetObjectData(ISerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            // The items are written as a CustomID[] under "items", the exact type and key the
            // deserialization constructor reads back.
            CustomID[] items = new CustomID[this.Count];
            this.CopyTo(items, 0);
            info.AddValue("items", items);
        }

        /// <summary>
        ///  Creates a clone of this class
        /// </summary>
        public virtual object Clone()
        {
            CustomIDCollection clone = new CustomIDCollection();
            foreach (CustomID item in this.Items)
            {
                // A null entry fails this test and is copied as null. Every non-null CustomID is
                // cloned, so the copy shares no item with the original.
                ICloneable cl = (item as ICloneable);
                if (cl != null)
                {
                    clone.Add((CustomID)cl.Clone());
                }
                else
                {
                    clone.Add(item);
                }
            }
            return clone;
        }
    }
}
