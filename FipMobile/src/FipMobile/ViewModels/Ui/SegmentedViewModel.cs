/*
 * Tracks a fixed list of segments, with at most one selected and each either enabled or disabled.
 * Selection and enable changes do not notify the flags themselves; instead they bump an
 * UpdateCount counter on the segment and on the model so bound views redraw. Those counter changes
 * are posted to the main thread. Segments start disabled and unselected, and nothing is selected
 * until ChangeSelectedSegment runs.
 */
using System;
using System.Collections.Generic;
using Ralsanex.Mvvm;
using Xamarin.Forms;

namespace FipMobile.ViewModels.Ui
{
    class SegmentedViewModel : BaseViewModel
    {
        public class Segment : NotifierObject
        {
            public static readonly string PropertyUpdateCount = "UpdateCount";

            private int _updateCount;

            public Segment(string text)
            {
                Text = text;
            }

            public int UpdateCount
            {
                get => _updateCount;
                // The assignment and its notification are handed to
                // Device.BeginInvokeOnMainThread, so they run on the main thread.
                set => Device.BeginInvokeOnMainThread(() => ChangeProperty(PropertyUpdateCount, value, ref _updateCount));
            }
            public bool Enabled { get; protected internal set; }
            public bool Selected { get; protected internal set; }
            public string Text { get; private set; }

            /// <summary>
            /// Bumps UpdateCount so views reread Text, which has no notification of its own.
            /// </summary>
            public void ChangeText(string text)
            {
                Text = text;
                UpdateCount++;
            }
        }

        public static readonly string PropertyUpdateCount = "UpdateCount";

        private readonly List<Segment> _segments;

        private int _updateCount;

        public SegmentedViewModel(params Segment[] segments)
        {
            // -1 means no selection, so the first selection finds no old segment to clear.
            SelectedSegmentIndex = -1;
            _segments = new List<Segment>(segments);
        }

        public int UpdateCount
        {
            get => _updateCount;
            set => Device.BeginInvokeOnMainThread(() => ChangeProperty(PropertyUpdateCount, value, ref _updateCount));
        }

        public int SelectedSegmentIndex { get; private set; }

        /// <summary>
        /// A segment not in the list gives index -1 and is ignored.
        /// </summary>
        public void ChangeSelectedSegment(Segment segment)
        {
            ChangeSelectedSegment(_segments.IndexOf(segment));
        }

        /// <summary>
        /// Ignores the current index and any out-of-range index, and does not check Enabled. Flags
        /// change first, then the counters are bumped: the model's, then the old segment's, then
        /// the new segment's.
        /// </summary>
        public void ChangeSelectedSegment(int index)
        {
            if (SelectedSegmentIndex == index)
                return;
            if (!SegmentIndexInRange(index))
                return;

            var oldSegment = SegmentIndexInRange(SelectedSegmentIndex) ? _segments[SelectedSegmentIndex] : null;
            var newSegment = _segments[index];

            // Change selected property to segments
            SelectedSegmentIndex = index;
            if (oldSegment != null)
            {
                oldSegment.Selected = false;
            }
            newSegment.Selected = true;

            // Update segments UI
            UpdateCount++;
            if (oldSegment != null)
            {
                oldSegment.UpdateCount++;
            }
            newSegment.UpdateCount++;
        }

        public void EnableSegment(Segment segment, bool enable)
        {
            EnableSegment(_segments.IndexOf(segment), enable);
        }

        /// <summary>
        /// Enabling only sets the flag and bumps the segment, and so does disabling an unselected
        /// segment. Disabling the selected segment moves the selection to another enabled segment,
        /// and throws when there is none.
        /// </summary>
        public void EnableSegment(int index, bool enable)
        {
            if (!SegmentIndexInRange(index))
                return;

            var segmentToEnable = _segments[index];
            if (segmentToEnable.Enabled == enable)
                return;

            if (enable)
            {
                segmentToEnable.Enabled = true;
                segmentToEnable.UpdateCount++;
                return;
            }

            if (segmentToEnable.Selected)
            {
                // The loop keeps overwriting, so it ends with the highest enabled index other than
                // this one. With three segments, 0 selected and 1 and 2 enabled, disabling 0
                // selects 2.
                var firstEnabledIndexFound = -1;
                for (var i = 0; i < _segments.Count; i++)
                {
                    if (i == index)
                        continue;
                    if (_segments[i].Enabled)
                        firstEnabledIndexFound = i;
                }
                if (firstEnabledIndexFound < 0)
                    throw new Exception("No segement enabled");

                // The flag is cleared before reselecting, so the old segment's bump inside
                // ChangeSelectedSegment redraws it as both disabled and unselected.
                segmentToEnable.Enabled = false;
                ChangeSelectedSegment(firstEnabledIndexFound);
            }
            else
            {
                segmentToEnable.Enabled = false;
                segmentToEnable.UpdateCount++;
            }
        }

        private bool SegmentIndexInRange(int index)
        {
            return index >= 0 && index < _segments.Count;
        }

        public Segment[] GetSegments()
        {
            // Returns a copy, so changing the array does not change the model's list.
            return _segments.ToArray();
        }
    }
}
