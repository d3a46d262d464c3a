/*
 * Holds the progress of one shareable transfer: item counters, percentage, byte counts, completion
 * and any error. All of these are freely settable, while the name is fixed at construction. Clone
 * returns a memberwise copy, so later changes to the original's fields do not affect the copy,
 * though both refer to the same Error object.
 */
using System;

namespace Ralsanex.Olx.Core.Services
{
    [Serializable]
    public class ShareableProgress : ICloneable
    {
        private int numberOfItems = 0;
        private int currentItemIndex = 0;

        private string shareableName;
        private Exception error;

        private bool completed;
        private int percentDone;
        private long transferredBytes;
        private long totalBytes;

        public ShareableProgress(string shareableName)
        {
            this.shareableName = shareableName;
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public override string ToString()
        {
            // The item counter is shown one-based, e.g. index 0 of 3 prints as 1/3, and the error
            // appears only as whether one is set.
            return String.Format("Name:{0} {1}/{2} {3}% Completed:{4} Error:{5}", this.shareableName, this.currentItemIndex + 1, this.numberOfItems, percentDone, completed, error != null);
        }
        public int NumberOfItems
        {
            get { return numberOfItems; }
            set { numberOfItems = value; }
        }

        public int CurrentItemIndex
        {
            get { return currentItemIndex; }
            set { currentItemIndex = value; }
        }

        /// <summary>
        /// Returns the name given to the constructor; no member can change it afterwards.
        /// </summary>
        public string MeasurementName
        {
            get { return this.shareableName; }
        }

        public Exception Error
        {
            get { return error; }
            set { error = value; }
        }

        public bool Completed
        {
            get { return completed; }
            set { completed = value; }
        }

        public int PercentDone
        {
            get { return percentDone; }
            set { percentDone = value; }
        }

        public long TransferredBytes
        {
            get { return transferredBytes; }
            set { transferredBytes = value; }
        }

        public long TotalBytes
        {
            get { return totalBytes; }
            set { totalBytes = value; }
        }
    }
}
