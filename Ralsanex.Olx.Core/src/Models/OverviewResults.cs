using System.Collections.Generic;

using Ralsanex.Kernos;
using Ralsanex.Otdr.Value;

namespace Ralsanex.Olx.Core.Models
{
    /// <summary>
    /// Snapshot of what the overview bar shows: its elements, the mode, where the selection sits
    /// relative to link start, and the optimize range.
    /// </summary>
    public class OverviewResults
    {
        /// <summary>
        /// Gets or sets the list of OverviewElements.
        /// </summary>
        /// <value>
        /// The element list.
        /// </value>
        public List<OverviewElement> ElementList { get; set; }

        /// <summary>
        /// Gets or sets the measurement mode (PreCert or AfterLink).
        /// </summary>
        /// <value>The measurement mode.</value>
        public MeasurementType MeasurementMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the selected item in the element list is before link start.
        /// </summary>
        /// <value><c>true</c> if [selected item is before link start] [is before link start]; otherwise, <c>false</c>.</value>
        public bool SelectedItemIsBeforeLinkStart { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the selected item in the element list is after link start.
        /// </summary>
        /// <value><c>true</c> if [selected item is after link start] [is after link start]; otherwise, <c>false</c>.</value>
        public bool SelectedItemIsAfterLinkStart { get; set; }


        /// <summary>
        /// Represents the start location (expressed as a percentage of the length of the overview bar) of a currently testing section (for use in optimize renders)
        /// </summary>
        public double? OptimizeRangeStartPercentage { get; set; }

        /// <summary>
        /// Represents the end location (expressed as a percentage of the length of the overview bar) of a currently testing section (for use in optimize renders)
        /// </summary>
        public double? OptimizeRangeEndPercentage { get; set; }

        /// <summary>
        /// Represents the start location of a currently testing section (for use in optimize renders)
        /// </summary>
        public double? OptimizeRangeStart { get; set; }

        /// <summary>
        /// Represents the end location of a currently testing section (for use in optimize renders)
        /// </summary>
        public double? OptimizeRangeEnd { get; set; }

        /// <summary>
        /// True when a measurement is in-progress (can be used to show a spinning wheel)
        /// </summary>
        public bool MeasureInProgress { get; set; }

        /// <summary>
        /// True when the measurement has progressed for long enough that optimization has commenced
        /// </summary>
        public bool OptimizePhaseReached { get; set; }
    }
}
